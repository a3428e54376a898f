/*
 * Drives the login screen. On appearing it tries a silent sign-in, or, when offline, checks for a
 * stored offline token; the login command runs the interactive sign-in. Both paths go to the tab
 * menu on Success and to the email page on SuccessWithoutEmailAddress, and only the interactive
 * path alerts on failure. The app mode is also exposed as a tab index so it can be switched from
 * this page.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        bool isAppModeVisible;
        public Command LoginCommand { get; }
        public List<AppMode> Tabs => new List<AppMode> { AppMode.Prod, AppMode.Pre, AppMode.Test, AppMode.Dev, AppMode.Demo };

        public bool IsAppModeVisible
        {
            get => isAppModeVisible;
            set
            {
                if (isAppModeVisible != value)
                {
                    isAppModeVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The index is the AppMode's numeric value in both directions, so a tab selects the mode
        /// whose value equals its position in Tabs. With no AppViewModel it reads 0 and a write
        /// changes no mode.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                if (AppViewModel != null)
                    return (int)AppViewModel.Mode;
                else
                    return 0;
            }
            set
            {
                if (SelectedTabIndex != value)
                {
                    if (AppViewModel != null)
                        App.Instance.Mode = (AppMode)value;

                    // The change is raised even when no mode was written, so the view re-reads the
                    // getter and falls back to 0.
                    RaisePropertyChanged();
                }
            }
        }

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await Login());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited: the page shows while the silent check runs, with IsBusy set until it
            // ends.
            TryAuthenticate();
        }

        private async void TryAuthenticate()
        {
            IsBusy = true;

            AuthenticationResult authenticationResult;

            // Offline, only the availability of a stored offline token is checked.
            if (App.IsConnected)
                authenticationResult = await App.AuthenticationService.TryAuthenticate(false);
            else
                authenticationResult = await App.AuthenticationService.CheckOfflineTokenAvailability();

            switch (authenticationResult)
            {
                case AuthenticationResult.Success:
                    await App.Instance.ContinueToTabMenuPage();
                    break;
                case AuthenticationResult.SuccessWithoutEmailAddress:
                    App.Instance.ContinueToEmailPage();
                    break;
                // Any other result leaves the user on the login page without an alert, to log in
                // by hand.
                default:
                    break;
            }

            IsBusy = false;
        }

        private async Task Login()
        {
            try
            {
                App.IsLoggingIn = true;
                IsBusy = true;
                var result = await App.AuthenticationService.Authenticate();

                switch (result)
                {
                    case AuthenticationResult.Success:
                        await App.Instance.ContinueToTabMenuPage();
                        break;
                    case AuthenticationResult.SuccessWithoutEmailAddress:
                        App.Instance.ContinueToEmailPage();
                        break;
                    case AuthenticationResult.Exception:
                    case AuthenticationResult.Failed:
                        // Exception and Failed show the same failure alert, while a user cancel
                        // ends quietly.
                        await App.DisplayAlert(nameof(LoginViewModel) + "." + nameof(Login),
                            AppResources.Authentication, AppResources.AuthenticationFailure, AppResources.Ok);
                        break;
                    case AuthenticationResult.UserCancel:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, "LoginPage/Login", e.ToString(), e);
            }
            finally
            {
                // The reset is marshalled to the main thread because the awaits above may resume
                // elsewhere; ChangeCanExecute makes a bound button re-check the command.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                    LoginCommand.ChangeCanExecute();
                    App.IsLoggingIn = false;
                });
            }
        }

        public void SetTestMode()
        {
            // Without an app view model there is no mode to switch, so the call is ignored.
            if (App.AppViewModel == null)
                return;

            App.Instance.Mode = AppMode.Test;
        }
    }
}
