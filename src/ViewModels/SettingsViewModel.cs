namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Galdelin.Valroren.Frontend.Api.Models.PushNotifications;
    using Galdelin.Valroren.Pro.Core.Components;
    using Galdelin.Valroren.Pro.Core.Enums;
    using Galdelin.Valroren.Pro.Core.Helpers;
    using Galdelin.Valroren.Pro.Core.Localization;
    using Galdelin.Valroren.Pro.Core.Models;
    using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
    using Galdelin.Valroren.Pro.Core.PushNotifications.Models;
    using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
    using Galdelin.Valroren.Pro.Core.Test;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Message = Galdelin.Valroren.Pro.Core.Models.Message;

    /// <summary>
    /// Backs the settings screen and its hidden tester tools. In demo mode no notification
    /// registration service is resolved, so any path that reaches that service must check the mode
    /// first.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
	{
		private const string CachedTagsKey = "cached_tags";

		private Pages.TermsAndConditionsPage tAndCPage;

		private bool isDebugControlsAvailable = false;

		private bool isLoadingTermsAndConditionsPage;
		public bool TestHandleNotificationAction = false;
		private Color appVersionColor = Styles.TextColor;
		private readonly INotificationRegistrationService _notificationRegistrationService;

		private string tags;

		private bool canSendNotification = true;
		private string sendPzNotificationText = "Send pz notification";
		private string sendMessageNotificationText = "Send msg notification";

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsViewModel"/> class.
		/// </summary>
		public SettingsViewModel()
		{
			// Returning early in demo mode leaves _notificationRegistrationService null and Tags
			// unset, so SendTestNotification branches on the mode before it uses the service.
			if (App.Instance.Mode == AppMode.Demo)
			{
				return;
			}
			
			_notificationRegistrationService = ServiceContainer.Resolve<INotificationRegistrationService>();
			// UpdateTags is async void and is not awaited, so Tags may still be null just after
			// construction and gets filled in later through a property change.
			UpdateTags();
		}

		/// <summary>
		/// Gets the update language command.
		/// </summary>
		/// <value>The update language command.</value>
		public Command<string> UpdateLanguageCommand
        {
			get
            {
				// A new command instance is built on every get, so a binding that reads the
				// property twice gets two separate commands.
				return new Command<string>((string language) =>
				{
					UpdateLanguage(language);
				});
            }
        }

		/// <summary>
		/// Gets the phone command.
		/// </summary>
		/// <value>The phone command.</value>
		public Command PhoneCommand
		{
			get
			{
				return new Command(async () =>
				{
					await OpenLink(this.AppViewModel.Company?.Phone, LinkType.Phone);
				});
			}
		}

		/// <summary>
		/// Gets the email command.
		/// </summary>
		/// <value>The email command.</value>
		public Command EmailCommand
		{
			get
			{
				return new Command(async () =>
				{
					await OpenLink(this.AppViewModel.Company?.Email, LinkType.Email);
				});
			}
		}

		/// <summary>
		/// Gets the website command.
		/// </summary>
		/// <value>The website command.</value>
		public Command WebsiteCommand
		{
			get
			{
				return new Command(async () =>
				{
					await OpenLink(this.AppViewModel.Company?.Website, LinkType.Website);
				});
			}
		}

		/// <summary>
		/// Gets the pin command.
		/// </summary>
		/// <value>The pin command.</value>
		public Command PinCommand
		{
			get
			{
				return new Command(async () =>
				{
					await App.PushModal(new Pages.PinPage(true));
				});
			}
		}

		/// <summary>
		/// Gets the show terms and conditions command.
		/// </summary>
		/// <value>The show terms and conditions command.</value>
		public Command ShowTermsAndConditionsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await ShowTermsAndConditions();
				});
			}
		}

		/// <summary>
		/// Gets the logout command.
		/// </summary>
		/// <value>The logout command.</value>
		public Command LogoutCommand
		{
			get
			{
				return new Command(async () =>
				{
					await Logout();
				});
			}
		}

		/// <summary>
		/// Gets the toggle app mode visibility command.
		/// </summary>
		/// <value>The toggle app mode visibility command.</value>
		public Command ToggleAppModeVisibilityCommand
		{
			get
			{
				return new Command(() =>
				{
					// This only flips a flag on the shared AppViewModel, so the effect reaches
					// every screen that reads IsAppModeHidden, not just this one.
					App.AppViewModel.IsAppModeHidden = !App.AppViewModel.IsAppModeHidden;
				});
			}
		}

		/// <summary>
		/// Gets the run tests command.
		/// </summary>
		/// <value>The run tests command.</value>
		public Command RunTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.All);
				});
			}
		}

		/// <summary>
		/// Gets the run login tests command.
		/// </summary>
		/// <value>The run login tests command.</value>
		public Command RunLoginTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Login);
				});
			}
		}

        /// <summary>
        /// Gets the run map tests command.
        /// </summary>
        /// <value>The run map tests command.</value>
        public Command RunMapTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Map);
				});
			}
		}

		/// <summary>
		/// Gets the run away mode tests command.
		/// </summary>
		/// <value>The run away mode tests command.</value>
		public Command RunAwayModeTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.AwayMode);
				});
			}
		}

		/// <summary>
		/// Gets the run routes tests command.
		/// </summary>
		/// <value>The run routes tests command.</value>
		public Command RunRoutesTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Routes);
				});
			}
		}

		/// <summary>
		/// Gets the run immobilizer tests command.
		/// </summary>
		/// <value>The run immobilizer tests command.</value>
		public Command RunImmobilizerTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Immobilizer);
				});
			}
		}

		/// <summary>
		/// Gets the run messages tests command.
		/// </summary>
		/// <value>The run messages tests command.</value>
		public Command RunMessagesTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Messages);
				});
			}
        }

		/// <summary>
		/// Gets the run geofence tests command.
		/// </summary>
		/// <value>The run geofence tests command.</value>
		public Command RunGeofenceTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Geofence);
				});
			}
		}

		/// <summary>
		/// Gets the run update app tests command.
		/// </summary>
		/// <value>The run update app tests command.</value>
		public Command RunUpdateAppTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.UpdateApp);
				});
			}
		}

		/// <summary>
		/// Gets the run maintenance tests command.
		/// </summary>
		/// <value>The run maintenance tests command.</value>
		public Command RunMaintenanceTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Maintenance);
				});
			}
		}

		/// <summary>
		/// Gets the run PIN tests command.
		/// </summary>
		/// <value>The run PIN tests command.</value>
		public Command RunPinTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Pin);
				});
			}
		}

		/// <summary>
		/// Gets the run repro tests command.
		/// </summary>
		/// <value>The run repro tests command.</value>
		public Command RunReproTestsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.RunTests(TestType.Repro);
				});
			}
		}

		/// <summary>
		/// Gets the show splash command.
		/// </summary>
		/// <value>The show splash command.</value>
		public Command ShowSplashCommand
		{
			get
			{
				return new Command(() =>
				{
					App.Instance.MainPage = new Pages.Splash();
				});
			}
		}

        /// <summary>
        /// Gets the crash app command.
        /// </summary>
        /// <value>The crash app command.</value>
        public Command CrashAppCommand
		{
			get
			{
				return new Command(async () =>
				{
					// The button order passed is "No" then "Crash", and isConfirmed is true only
					// when "Crash" is picked.
					var isConfirmed = await App.DisplayAlert(nameof(SettingsViewModel), "Crash App", "Are you sure?", "No", "Crash");
					if (isConfirmed)
					{
						// This is thrown inside an async command lambda, so it escapes on the UI
						// context as an unhandled exception instead of reaching the caller.
						throw new Exception("Crash App Test");
					}
				});
			}
		}

		/// <summary>
		/// Gets the throw unauthorized exception command.
		/// </summary>
		/// <value>The throw unauthorized exception command.</value>
		public Command ThrowUnauthorizedExceptionCommand
		{
			get
			{
				return new Command(() =>
				{
					App.DataService.Remote.RaiseUnauthorized();
				});
			}
		}

		/// <summary>
		/// Gets the send message notification command.
		/// </summary>
		/// <value>
		/// The send message notification command.
		/// </value>
		public Command SendMessageNotificationCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.SendMessageNotification();
				});
			}
		}

		/// <summary>
		/// Gets the send pz notification command.
		/// </summary>
		/// <value>
		/// The send pz notification command.
		/// </value>
		public Command SendPzNotificationCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.SendPzNotification();
				});
			}
		}

		/// <summary>
		/// Gets the clear logging command.
		/// </summary>
		/// <value>The clear logging command.</value>
		public Command ClearLoggingCommand
		{
			get
			{
				return new Command(() =>
				{
					this.ClearLogging();
				});
			}
		}

		/// <summary>
		/// Gets the copy log session command.
		/// </summary>
		/// <value>The copy log session command.</value>
		public Command CopyLogSessionCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.CopyLogSession();
				});
			}
		}

		/// <summary>
		/// Gets the copy logging command.
		/// </summary>
		/// <value>The copy logging command.</value>
		public Command CopyLoggingCommand
		{
			get
			{
				return new Command(async () =>
				{
					await this.CopyLogging();
				});
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is dutch selected.
		/// </summary>
		/// <value><c>true</c> if this instance is dutch selected; otherwise, <c>false</c>.</value>
		public bool IsDutchSelected => LocalStorageHelper.SelectedLanguage == "nl";

		/// <summary>
		/// Gets a value indicating whether this instance is english selected.
		/// </summary>
		/// <value><c>true</c> if this instance is english selected; otherwise, <c>false</c>.</value>
		public bool IsEnglishSelected => LocalStorageHelper.SelectedLanguage == "en";

		/// <summary>
		/// Gets a value indicating whether this instance is demo mode.
		/// </summary>
		/// <value><c>true</c> if this instance is demo mode; otherwise, <c>false</c>.</value>
		public bool IsDemoMode => App.Instance.Mode == AppMode.Demo;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is debug controls available.
		/// </summary>
		/// <value><c>true</c> if this instance is debug controls available; otherwise, <c>false</c>.</value>
		public bool IsDebugControlsAvailable
		{
			get => this.isDebugControlsAvailable;
			set
			{
				if (this.isDebugControlsAvailable == value)
					return;

				this.isDebugControlsAvailable = value;
				this.RaisePropertyChanged(nameof(this.IsDebugControlsAvailable));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is loading terms and conditions page.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is loading terms and conditions page; otherwise, <c>false</c>.
		/// </value>
		public bool IsLoadingTermsAndConditionsPage
		{
			get => this.isLoadingTermsAndConditionsPage;
			set
			{
				if (this.isLoadingTermsAndConditionsPage == value)
					return;

				this.isLoadingTermsAndConditionsPage = value;
				this.RaisePropertyChanged(nameof(this.IsLoadingTermsAndConditionsPage));
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is subscribed to notifications.
		/// </summary>
		/// <value><c>true</c> if this instance is subscribed to notifications; otherwise, <c>false</c>.</value>
		public bool IsSubscribedToNotifications => App.IsSubscribedToNotifications;

		/// <summary>
		/// Gets the application version.
		/// </summary>
		/// <value>The application version.</value>
		public string AppVersion => App.AppViewModel.AppVersion;

		/// <summary>
		/// Gets or sets the color of the application version.
		/// </summary>
		/// <value>The color of the application version.</value>
		public Color AppVersionColor
		{
			get => this.appVersionColor;
			set
			{
				if (this.appVersionColor == value)
					return;

				this.appVersionColor = value;
				this.RaisePropertyChanged(nameof(this.AppVersionColor));
			}
		}

		/// <summary>
		/// Gets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		public string UserName => App.UserName;

		/// <summary>
		/// Gets the logging.
		/// </summary>
		/// <value>The logging.</value>
		public string Logging => string.Join(Environment.NewLine, App.LogRecords.Select(b => b.Message));

		/// <summary>
		/// Gets a value indicating whether this instance has logging.
		/// </summary>
		/// <value><c>true</c> if this instance has logging; otherwise, <c>false</c>.</value>
		public bool HasLogging => !String.IsNullOrEmpty(this.Logging);

		/// <summary>
		/// Demo mode counts as able to use notifications even when the platform cannot, because
		/// demo sends are simulated locally.
		/// </summary>
		public bool CanUseNotifications => App.Instance.CanUseNotifications || App.Instance.Mode == AppMode.Demo;

		public string CantUseNotificationsReason => App.Instance.CantUseNotificationsReason;

		/// <summary>
		/// Gets the log session.
		/// </summary>
		/// <value>The log session.</value>
		public string LogSession => App.Logger?.Session;

		/// <summary>
		/// Gets the tags.
		/// </summary>
		/// <value>The tags.</value>
		public string Tags
		{
			get => tags;
			set
			{
				if (string.Equals(tags, value, StringComparison.Ordinal))
					return;

				tags = value;
				this.RaisePropertyChanged(nameof(this.Tags));
			}
		}

		/// <summary>
		/// Logging and HasLogging are computed and have no change notification of their own, so
		/// they are raised here to pick up records added while the page was hidden.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();
			this.RaisePropertyChanged(nameof(this.Logging));
			this.RaisePropertyChanged(nameof(this.HasLogging));
			this.RaisePropertyChanged(nameof(this.AppVersionColor));
		}

		private async Task Logout()
		{
			var isConfirmed = await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(Logout), AppResources.Logout, AppResources.ConfirmLogout, AppResources.Cancel, AppResources.Ok);
			if (isConfirmed)
			{
				await App.Instance.Logout(true);
			}
		}

		public bool CanSendNotification
		{
			get => canSendNotification;
			set
			{
				if (this.canSendNotification == value)
					return;

				this.canSendNotification = value;
				this.RaisePropertyChanged(nameof(this.CanSendNotification));
			}
		}

		public string SendPzNotificationText
		{
			get => sendPzNotificationText;
			set
			{
				if (string.Equals(sendPzNotificationText, value, StringComparison.Ordinal))
					return;

				sendPzNotificationText = value;
				this.RaisePropertyChanged(nameof(this.SendPzNotificationText));
			}
		}

		public string SendMessageNotificationText
		{
			get => sendMessageNotificationText;
			set
			{
				if (string.Equals(sendMessageNotificationText, value, StringComparison.Ordinal))
					return;

				sendMessageNotificationText = value;
				this.RaisePropertyChanged(nameof(this.SendMessageNotificationText));
			}
		}

		/// <summary>
		/// PriveZakelijk messages also carry the first unit's id, so this needs at least one unit
		/// to be loaded.
		/// </summary>
		private async Task SendPzNotification()
		{
			await SendTestNotification(ActionType.PriveZakelijk, "If the app is in the background a notification should display. When this notification is tapped, the Routes page should be opened so you can set the route to either private or business. If the app is on the foreground, a message should appear in the messages page. Tapping this message should open the Routes page.");
		}

		private async Task SendMessageNotification()
        {
            await SendTestNotification(ActionType.Message, "If the app is in the background a notification should display. When this notification is tapped, the Message page should be opened. If the app is on the foreground, a message should appear in the messages page. Tapping this message should open the Message page.");
        }

		/// <summary>
		/// The button is locked during the send. Both button texts are always reset in finally, and
		/// the method returns null whenever any step fails.
		/// </summary>
		public async Task<Message> SendTestNotification(ActionType action, string text, bool delay = true)
		{
			try
			{
				CanSendNotification = false;

				// The delay shows a 3, 2, 1 countdown of about 3 seconds on the matching button,
				// giving the tester time to background the app before the send.
				if (delay)
				{
					await DelaySendNotification(action);
				}

				var message = await CreateMessage(action, text);
				if (message == null)
				{
					App.Logger.Log(LogType.Warning, nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "CreateMessage failed");
					await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "CreateMessage failed", "Unable to create message. See logging for details.", AppResources.Ok, null);
					return null;
				}
				// The request is tagged only with the user name, so with an empty name the send
				// could not target anyone. The message has already been created by the time this
				// check runs.
				if (string.IsNullOrEmpty(App.UserName))
				{
					await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "Unable to send notification", $"Reason: UserName is empty", AppResources.Ok, null);
					App.Logger.Log(LogType.Warning, nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "Unable to send notification. Reason: UserName is empty");
					return null;
				}
				var request = new NotificationRequest
				{
					Title = $"Test notification {action}",
					Text = text,
					Tags = new[]
					{
						App.UserName,
					},
					Data = message.Data,
					Silent = false,
				};

				// Demo mode skips the remote service, because that service was never resolved in
				// the constructor.
				if (App.Instance.Mode == AppMode.Demo)
					SimulateNotification(message);
				else if (!await this._notificationRegistrationService.SendNotification(request))
				{
					await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "Unable to send notification", "Something went wrong in notificationService, see logging for details.", AppResources.Ok, null);
					App.Logger.Log(LogType.Warning, nameof(SettingsViewModel) + "." + nameof(SendTestNotification), "Unable to send notification. Something went wrong in notificationService.");
					return null;
				}

				// This pause keeps the button disabled for one more second after a send, so rapid
				// taps cannot send several at once.
				await Task.Delay(1000);
				CanSendNotification = true;
				
				return message;
			}
			catch (Exception ex)
			{
				// The "Error" text is overwritten right away in finally, so it shows at most until
				// the alert is dismissed.
				if (action == ActionType.PriveZakelijk)
					this.SendPzNotificationText = "Error";
				else
					this.SendMessageNotificationText = "Error";

				await App.DisplayAlert(
					nameof(SettingsViewModel) + "." + nameof(SendTestNotification),
					"Unable to send test notification",
					"See logging for details",
					"OK",
					null);

				App.Logger.Log(LogType.Exception, nameof(SettingsViewModel) + "." + nameof(SendTestNotification), $"action: {action}, text:{text}, ex?.ToString()", ex);
				return null;
			}
			finally
			{
				this.CanSendNotification = true;
				// Reset texts
				this.SendPzNotificationText = "Send pz notification";
				this.SendMessageNotificationText = "Send msg notification";
			}
		}

		/// <summary>
		/// The countdown runs from i = 3 down to 1, one second per step, so it adds about 3 seconds
		/// before the send.
		/// </summary>
		private async Task DelaySendNotification(ActionType action)
		{
			for (int i = 3; i > 0; i--)
			{
				if (action == ActionType.PriveZakelijk)
					this.SendPzNotificationText = i.ToString();
				else
					this.SendMessageNotificationText = i.ToString();
				await Task.Delay(1000);
			}

			if (action == ActionType.PriveZakelijk)
				this.SendPzNotificationText = $"Sending to {App.UserName}...";
			else
				this.SendMessageNotificationText = $"Sending to {App.UserName}...";
		}

		private void SimulateNotification(Message message)
		{
			var notificationService = ServiceContainer.Resolve<IPushNotificationActionService>();
			// TestHandleNotificationAction applies to one simulated notification only and is
			// cleared right after, so every test has to set it again.
			notificationService.PushNotificationReceived(message.Data, TestHandleNotificationAction);
			TestHandleNotificationAction = false;
		}

		private async Task<Message> CreateMessage(ActionType action, string text)
		{
			// The action is sent as its integer value, so the receiving side depends on the enum's
			// numeric values staying the same.
			var messageData = new List<MessageData> { new MessageData { Name = "action", Value = ((int)action).ToString() } };
			if (action == ActionType.PriveZakelijk)
			{
				if (App.Units == null || !App.Units.Any())
				{
					App.Logger.Log(LogType.Warning, nameof(SettingsViewModel) + "." + nameof(CreateMessage), "No units found");
					await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(CreateMessage), "No units found", "Unable to send PZ message", "OK", null);
					return null;
				}
				messageData.Add(new MessageData { Name = "itemid", Value = App.Units.First().Id.ToString() });
			}
			var message = new Message
			{
				Recipient = App.UserName,
				Sender = "App",
				Title = action.ToString(),
				Body = text,
				MessageData = messageData,
				Sent = DateTime.Now,
			};
			var createdMessage = await App.DataService.CreateMessage(message);
			if (createdMessage == null)
			{
				return createdMessage;
			}

			// The messageId is added only after the server returns the created message, because
			// the id exists only at that point.
			createdMessage.MessageData.Add(new MessageData { Name = "messageId", Value = createdMessage.Id.ToString() });
			return createdMessage;
		}

		private void ClearLogging()
		{
			App.LogRecords?.Clear();
			this.RaisePropertyChanged(nameof(this.Logging));
			this.RaisePropertyChanged(nameof(this.HasLogging));
		}

		private async Task CopyLogSession()
		{
			await Clipboard.SetTextAsync(this.LogSession);
			await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(CopyLogSession), "Copy session Id", "Log session copied to clipboard", "OK", null);
		}

		private async Task CopyLogging()
		{
			// A null LogSession is joined as empty text, so the copy starts with a blank line.
			await Clipboard.SetTextAsync(LogSession + Environment.NewLine + Logging);
			await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(CopyLogSession), "Copy logging", "Logging copied to clipboard", "OK", null);
		}

		/// <summary>
		/// Shows the alert.
		/// </summary>
		/// <param name="message">The message.</param>
		private void ShowAlert(string message)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				App.DisplayAlert(ToString(), "Push Notifications", message, "OK", null).ContinueWith(task =>
				{
					if (task.IsFaulted == true)
					{
						throw task.Exception;
					}
				});
			});
		}

		/// <summary>
		/// Updates the tags.
		/// </summary>
		private async void UpdateTags()
		{
			try
			{
				var savedTags = await SecureStorage.GetAsync(CachedTagsKey);
				this.Tags = savedTags;
			}
			catch (Exception ex)
			{
				App.Logger.Log(LogType.Exception, nameof(SettingsViewModel) + "." + nameof(UpdateTags), ex.ToString(), ex);
			}
		}

		/// <summary>
		/// Opening the test controls also turns on local log collection and turns the version label
		/// green as a visible sign.
		/// </summary>
		public void ShowTestControls(bool open)
		{
			IsDebugControlsAvailable = open;
			App.CollectLocalLogging = open;
			AppVersionColor = open ? Styles.Green : Styles.TextColor;
		}

        public string PinButtonText => IsPinEnabled ? AppResources.ChangePin : AppResources.SetPin;

        /// <summary>
        /// The setter never turns a PIN on. When the value changes it only offers to clear the PIN,
        /// and setting up a PIN goes through PinCommand.
        /// </summary>
        public bool IsPinEnabled
        {
            get => LocalStorageHelper.HasPin;
            set
            {
                if (IsPinEnabled == value)
					return;

				// DisablePin is async void and is not awaited, so the two notifications below fire
				// before the user answers. DisablePin raises IsPinEnabled again once the dialog
				// closes.
				DisablePin();

				this.RaisePropertyChanged(nameof(this.PinButtonText));
				this.RaisePropertyChanged(nameof(this.IsPinEnabled));
			}
		}

        /// <summary>
        /// The PIN is cleared only when one exists and the user confirms. Either way IsPinEnabled
        /// is raised afterwards so the toggle goes back to the stored state.
        /// </summary>
        private async void DisablePin()
        {
            var toggled = LocalStorageHelper.HasPin;

			if (toggled)
				toggled = await App.DisplayAlert(nameof(SettingsViewModel) + "." + nameof(IsPinEnabled), AppResources.DisablePinTitle, AppResources.DisablePinDescription, AppResources.Cancel, AppResources.Ok);
			if (toggled)
            {
                LocalStorageHelper.ClearPin();
            }

			this.RaisePropertyChanged(nameof(this.IsPinEnabled));
			this.RaisePropertyChanged(nameof(this.PinButtonText));
        }

		public string FingerPrintTimeText => $"Show pin after {App.ShowPinAfter.TotalSeconds}s";

		public bool TestFingerPrintTime
		{
			// The test value is exactly 10 seconds. Any other interval reads as off, and turning
			// it off sets 300 seconds.
			get => App.ShowPinAfter.TotalSeconds == 10;
			set
			{
				if (TestFingerPrintTime == value)
					return;

				App.ShowPinAfter = value ?
					new TimeSpan(hours: 0, minutes: 0, seconds: 10) :
					new TimeSpan(hours: 0, minutes: 0, seconds: 300);
				this.RaisePropertyChanged(nameof(this.FingerPrintTimeText));

				this.RaisePropertyChanged(nameof(this.TestFingerPrintTime));
			}
		}

		public bool TestInMaintenance
		{
			get => App.TestMaintenance == TestMaintenanceMode.ReturnActiveMaintenance;
			set
			{
				if (TestInMaintenance == value)
					return;
				App.TestMaintenance = value ? TestMaintenanceMode.ReturnActiveMaintenance : TestMaintenanceMode.Off;
				this.RaisePropertyChanged(nameof(this.TestInMaintenance));
			}
		}

		public bool TestAppUpdateVersion
		{
			get => App.TestAppUpdateVersion != null;
			set
			{
				if (TestAppUpdateVersion == value)
					return;
				// The fake version is the current one with ".1" appended, for example 2.3 becomes
				// 2.3.1, so it looks newer.
				App.TestAppUpdateVersion = value ? VersionTracking.CurrentVersion + ".1" : null;
				this.RaisePropertyChanged(nameof(this.TestAppUpdateVersion));
			}
		}

		private async Task ShowTermsAndConditions()
		{
			this.IsLoadingTermsAndConditionsPage = true;
			// The terms page is built once and reused on later opens.
			if (tAndCPage == null)
				tAndCPage = new Pages.TermsAndConditionsPage(false);

			await App.PushModal(tAndCPage);
			this.IsLoadingTermsAndConditionsPage = false;
		}

		private async Task RunTests(TestType testType)
		{
			var tests = new TestRunner();
			// The 500 is passed to TestRunner as is, and its meaning is defined there.
			await tests.RunTests(500, testType);
		}

		/// <summary>
		/// Opens the link.
		/// </summary>
		/// <param name="link">The link.</param>
		/// <param name="linkType">Type of the link.</param>
		private async Task OpenLink(string link, LinkType linkType)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(link))
				{
					return;
				}

				switch (linkType)
				{
					case LinkType.Email:
						link = "mailto:" + link;
						break;
					case LinkType.Phone:
						// For a phone link the dialer opens here and the launcher is not used. Any
						// failure is logged and not shown to the user.
						PhoneDialer.Open(link);
						return;
				}

				await Launcher.OpenAsync(link);
			}
			catch (Exception ex)
			{
				App.Logger.Log(LogType.Exception, nameof(SettingsViewModel) + "." + nameof(OpenLink), $"link: {link}, linkType:{linkType}, ex?.ToString()", ex);
			}
		}

		/// <summary>
		/// Updates the language.
		/// </summary>
		/// <param name="language">The language.</param>
		private void UpdateLanguage(string language)
		{
			LocalStorageHelper.SelectedLanguage = language;
			// An invalid language code throws CultureNotFoundException, and by that point the code
			// has already been saved to storage.
			AppResources.Culture = new CultureInfo(language);
			Localization.Translator.Instance.Invalidate();
			this.RaisePropertyChanged(nameof(this.IsEnglishSelected));
			this.RaisePropertyChanged(nameof(this.IsDutchSelected));
			this.RaisePropertyChanged(nameof(this.PinButtonText));
			this.RaisePropertyChanged(nameof(this.AppVersion));
		}

		public void UpdatePinSettingsUI()
		{
			this.RaisePropertyChanged(nameof(this.IsPinEnabled));
			this.RaisePropertyChanged(nameof(this.PinButtonText));
		}
	}
}
