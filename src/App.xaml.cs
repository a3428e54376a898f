/*
 * Acts as the application root: it picks the backend for the stored mode, tracks connectivity and
 * user idle time, and decides which top-level page is shown. A mode change goes through the Mode
 * setter, which persists the mode and rebuilds the static DataService, AuthenticationService and
 * push-notification services, so those statics are replaced rather than reset. Navigation moves
 * MainPage between a splash, maintenance, update, login, email, PIN and tab page, reusing cached
 * page instances until ClearData drops them. Modal pages are pushed on MainPage's navigation and
 * tracked through ActivePage, which alerts and the terms page rely on. Units and messages are held
 * in static collections, with messages kept as JSON in the application properties.
 */
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Interfaces;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.PushNotifications.Enums;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
using Galdelin.Valroren.Pro.Core.Services;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core
{
    public partial class App : Application
    {
        /// <summary>
        /// Set in the constructor and exposed through Instance, so static members reach the running
        /// app only after it has been constructed.
        /// </summary>
        private static App app;

        /// <summary>
        /// Replaced by InitDataService on every mode change; a reference held elsewhere keeps
        /// pointing to the previous instance.
        /// </summary>
        internal static DataService DataService;
        public static AuthenticationService AuthenticationService;
        public bool IsRunningOniOSSimulator;
        /// <summary>
        /// Stamped by LoadUnitsAtOnce after every fetch attempt, including one that returned null,
        /// and reset to DateTime.MinValue by ClearData.
        /// </summary>
        public static DateTime UnitsRetrieved;
        public static DateTime UnitNotificationsRetrieved;

        /// <summary>
        /// Backing field of Mode; it holds the enum's default value until the constructor assigns
        /// the stored mode.
        /// </summary>
        private AppMode mode;

        private static AppViewModel appViewModel;

        public static bool IsRunningTests;
        public static string TestAlert;

        public CustomTabPage TabsPage;

        private LoginPage loginPage;
        private EmailPage emailPage;
        private PinPage pinPage;
        private TermsAndConditionsPage tAndcPage;
        public static List<string> TestErrors;
        public static int Checks;
        public static bool TestAcceptTAndCFailed;
        public static bool TestAuthenticationFailed;
        public static string TestAppUpdateVersion;
        public static TestMaintenanceMode TestMaintenance;
        /// <summary>
        /// Answer of the next DisplayAlert while tests run; a test sets false to decline one alert.
        /// </summary>
        public static bool DisplayAlertReturnValue { get; set; } = true;
        public static List<LogRecord> LogRecords { get; set; } = new List<LogRecord>();

        /// <summary>
        /// Idle time after which a stored PIN is asked again; the tester switch sets 10 s.
        /// </summary>
        public static TimeSpan ShowPinAfter { get; set; } = TimeSpan.FromSeconds(300);
        /// <summary>
        /// Time of the last counted activity, in UTC; UpdateUserActivity compares it with
        /// ShowPinAfter and the navigation methods reset it.
        /// </summary>
        public DateTime LastActivity { get; set; } = DateTime.UtcNow;

        public static bool? HasUnsafeArea { get; set; }

        public Page ActivePage;
        public BaseView ActiveView;
        public static Thickness SafeAreaInset { get; set; }
        public static LogHelper Logger { get; set; }
        public static ObservableCollection<Unit> Units { get; set; }
        public static ObservableCollection<EventNotification> UnitNotifications { get; set; }
        public static List<Message> Messages { get; set; }
        public static Unit SelectedUnit { get; set; }

        /// <summary>
        /// While true, CheckAppAvailability returns at once, so resuming the app during login skips
        /// the maintenance and update checks.
        /// </summary>
        public static bool IsLoggingIn { get; set; }

        private INotificationRegistrationService pnRegistrationService;

        public bool CanUseNotifications;
        public string CantUseNotificationsReason;

        public static bool IsDemo => AppViewModel.IsDemoMode;
        public static string UserName { get; set; }
        /// <summary>
        /// True for any UserName that is not null, empty or whitespace; ClearData sets it empty, so
        /// HandleNotificationAction then ignores notifications.
        /// </summary>
        public static bool IsLoggedIn => !string.IsNullOrWhiteSpace(UserName);
        public static bool CollectLocalLogging { get; set; }
        public static bool IsSubscribedToNotifications { get; set; }

        /// <summary>
        /// The enum member's name, used in Logout to pick only this app's event notifications.
        /// </summary>
        public static string Label => AppLabel.Galdelin.ToString();

        private UnitDetailsPage unitDetailsPage;

        public AppMode Mode
        {
            get => mode;
            set
            {
                // Assigning the current value returns early, so the data services are not rebuilt;
                // the constructor covers that case with its own null check of DataService.
                if (mode == value)
                {
                    return;
                }

                mode = value;
                this.OnPropertyChanged("Mode");
                AppViewModel.SetMode(mode);

                // Persisted before InitDataService, which reads Mode and already sees the new
                // value here.
                LocalStorageHelper.AppMode = mode;
                InitDataService();
            }
        }

        public static event ChangeOfflineModeHandler ChangeOfflineMode;
        public static event ChangeOfflineModeHandler ChangeIsConnected;
        public static bool IsConnected { get; set; }
        public static bool OfflineMode { get; set; }

        /// <summary>
        /// Created on first read and kept for the app's lifetime; IsDemo reads it too.
        /// </summary>
        public static AppViewModel AppViewModel
        {
            get
            {
                if (appViewModel == null)
                {
                    appViewModel = new AppViewModel();
                }

                return appViewModel;
            }
        }

        public static App Instance => app;

        public App(bool isRunningOniOSSimulator = false, int androidStatusbarHeight = 0, int androidNavbarHeight = 0)
        {
            // Only the top inset is set, from the Android status bar height.
            SafeAreaInset = new Thickness(0, androidStatusbarHeight, 0, 0);

            IsRunningOniOSSimulator = isRunningOniOSSimulator;

            InitializeComponent();

            app = this;
            // The logger must exist before Mode is assigned below, because the Mode setter calls
            // InitDataService, which logs.
            Logger = new LogHelper(IsRunningOniOSSimulator);

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // Only full internet access counts as connected; any other NetworkAccess value starts
            // the app in offline mode.
            IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            OfflineMode = !IsConnected;

            InitLanguage();

            // When the stored mode equals the field's default, the setter returns without building
            // services. Example: a stored mode equal to default(AppMode) leaves DataService null,
            // so the check below runs InitDataService.
            Mode = LocalStorageHelper.AppMode;
            if (DataService == null)
            {
                InitDataService();
            }

            // The splash is the first page; later pages are chosen through the Continue methods.
            MainPage = new Splash();

            // Restores messages saved by UpdateLocalMessages in an earlier session.
            SetLocalMessages();
        }

        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IsConnected = (e.NetworkAccess == NetworkAccess.Internet);
            // Raised on every change, before any authentication, so listeners see IsConnected at
            // once while OfflineMode may still hold its earlier value.
            ChangeIsConnected?.Invoke(this, new ChangeOfflineModeArgs());

            if (IsConnected)
            {
                // The online check runs, since the connection is back. Any result other than
                // Failed counts as usable, and the unit list is reloaded from the server.
                if (await AuthenticationService.TryAuthenticate() != AuthenticationResult.Failed)
                {
                    // Reached only when the check did not fail; on Failed, OfflineMode keeps its
                    // earlier value even though IsConnected is now true.
                    InvokeOfflineMode(!IsConnected);

                    await LoadUnitsAtOnce();
                }
            }
            else
            {
                // Losing internet sets offline mode straight away, with no server call.
                InvokeOfflineMode(!IsConnected);
            }
        }

        public static void InvokeOfflineMode(bool offlineMode)
        {
            // Static and raised with a null sender, unlike ChangeIsConnected, which passes the
            // app.
            OfflineMode = offlineMode;
            ChangeOfflineMode?.Invoke(null, new ChangeOfflineModeArgs());
        }

        /// <summary>
        /// Demo mode gets a DemoClient. Every other mode gets an ValrorenClient built on that mode's
        /// API URL, or on VALROREN_API_URL and VALROREN_AUTH_URL when they are set. A mode that
        /// matches no branch gets empty URLs.
        /// </summary>
        private void InitDataService()
        {
            // Demo mode keeps these literal values as its URLs and client id; they are passed on
            // to the authentication and push-notification services.
            string apiUrl = "", authUrl = "", clientId = "";
            IValrorenClient remote = null;
            Logger.Log(LogType.Info, "InitDataService", $"Mode:{Mode}");

            if (Mode == AppMode.Demo)
            {
                apiUrl = "DEMO_API_URL";
                authUrl = "DEMO_AUTH_URL";
                clientId = "DEMO_CLIENTID";
                remote = new DemoClient(Logger);
            }
            else if (Mode == AppMode.Dev)
            {
                apiUrl = "https://api-dev.example";
                authUrl = "https://account-dev.example";
                clientId = "CLIENT_ID_DEV";
            }
            else if (Mode == AppMode.Test)
            {
                apiUrl = "https://api-test.example";
                authUrl = "https://account-test.example";
                clientId = "CLIENT_ID_TEST";
            }
            else if (Mode == AppMode.Pre)
            {
                apiUrl = "https://api-prerelease.example";
                authUrl = "https://account-prerelease.example";
                clientId = "CLIENT_ID_PROD";
            }
            else if (Mode == AppMode.Prod)
            {
                apiUrl = "https://frontend-api.example";
                authUrl = "https://account.example";
                clientId = "CLIENT_ID_PROD";
            }

            // Only a non-demo mode reaches here; the environment variables override the URLs but
            // not the client id, and an unset variable keeps the mode's value.
            if (remote == null)
            {
                apiUrl = Environment.GetEnvironmentVariable("VALROREN_API_URL") ?? apiUrl;
                authUrl = Environment.GetEnvironmentVariable("VALROREN_AUTH_URL") ?? authUrl;
                remote = new ValrorenClient(Logger, apiUrl);
            }

            // Both services are rebuilt on each call, so a mode change discards their earlier
            // state.
            DataService = new DataService(remote);
            AuthenticationService = new AuthenticationService(authUrl, clientId);

            // The push registration service is built on the API URL chosen above, including any
            // environment override.
            InitPushNotifications(apiUrl);
        }

        protected override void OnStart()
        {
            AppCenter.Start("android={android-app-secret};" +
                             $"ios={{ios-app-secret}}",
                             typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each resume repeats the maintenance and update checks, which may replace MainPage.
            CheckAppAvailability();
        }

        public async void CheckAppAvailability()
        {
            if (IsLoggingIn)
            {
                return;
            }

            // The update check runs only when no maintenance is active, so the maintenance page
            // wins when both apply.
            if (!await IsInMaintenance())
            {
                await CheckForAppUpdate();
            }
        }

        public async Task<bool> IsInMaintenance()
        {
            // Returns false without a server call unless Mode is Demo and a DataService exists.
            if (Mode != AppMode.Demo)
            {
                return false;
            }

            if (DataService == null)
            {
                return false;
            }

            MaintenanceSchedule maintenance = await DataService.GetMaintenance("valrorenpro_galdelin", LocalStorageHelper.SelectedLanguage);
            // The log line reads From and To with the null-conditional operator, so a null
            // schedule still logs.
            bool isInMaintenance = SettingsHelper.IsInMaintenance(maintenance);

            Logger.Log(LogType.Info, "App.CheckForMaintanence", $"CheckForMaintanence:valrorenpro_galdelin, language:{LocalStorageHelper.SelectedLanguage}, isInMaintenance:{isInMaintenance}, from:{maintenance?.From}, to:{maintenance?.To}, currentDateTime:{DateTimeOffset.UtcNow}");

            // The page switch is queued on the UI thread, so the method may return before MainPage
            // changes.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isInMaintenance)
                {
                    if (!(MainPage is MaintenancePage))
                    {
                        MainPage = new MaintenancePage(maintenance);
                    }
                }
                else if (MainPage is MaintenancePage)
                {
                    // overrideChecks skips both checks; without it, ContinueToLoginOrPin would
                    // call IsInMaintenance again while the maintenance page is still shown,
                    // landing here once more.
                    ContinueToLoginOrPin(overrideChecks: true);
                }
            });

            return isInMaintenance;
        }

        public async Task<bool> CheckForAppUpdate()
        {
            if (Mode != AppMode.Demo)
            {
                return false;
            }

            if (DataService == null)
            {
                return false;
            }

            Logger.Log(LogType.Info, "App.CheckForAppUpdate", $"CheckForAppUpdate: valrorenpro_galdelin, {Device.RuntimePlatform}, {VersionTracking.CurrentVersion}");

            string requiredAppVersion = await DataService.GetRequiredAppVersion("valrorenpro_galdelin", Device.RuntimePlatform);
            // ShouldUpdateApp compares the installed version with the server's required version
            // for this platform.
            bool shouldUpdateApp = SettingsHelper.ShouldUpdateApp(VersionTracking.CurrentVersion, requiredAppVersion);

            Logger.Log(LogType.Info, "App.CheckForAppUpdate", $"CheckForAppUpdate result: {shouldUpdateApp}, currentVersion:{VersionTracking.CurrentVersion}, requiredVersion:{requiredAppVersion}");

            Device.BeginInvokeOnMainThread(() =>
            {
                if (shouldUpdateApp)
                {
                    // An update page already shown is kept, so repeated checks do not rebuild it.
                    if (!(MainPage is UpdateAppPage))
                    {
                        MainPage = new UpdateAppPage();
                    }
                }
                else if (MainPage is UpdateAppPage)
                {
                    ContinueToLoginOrPin(overrideChecks: true);
                }
            });

            return shouldUpdateApp;
        }

        private void InitLanguage()
        {
            // Sets the culture for resource lookups from the stored language; a name CultureInfo
            // does not recognise throws here, during construction.
            AppResources.Culture = new CultureInfo(LocalStorageHelper.SelectedLanguage);
        }

        public void UpdateUserActivity()
        {
            DateTime utcNow = DateTime.UtcNow;
            // Example with ShowPinAfter at 300 s: activity 299 s after the last one refreshes
            // LastActivity; at 300 s or more, a user with a stored PIN goes to the PIN page.
            // Without a PIN, LastActivity is left unchanged, so every later call takes the else
            // branch too.
            if (utcNow - LastActivity < ShowPinAfter)
            {
                LastActivity = utcNow;
            }
            else if (LocalStorageHelper.HasPin)
            {
                ContinueToPinPage();
            }
        }

        public async Task Logout(bool deregisterDevice = false)
        {
            // Unsubscribe
            if (CanUseNotifications && deregisterDevice)
            {
                // ConfigureAwait(false) lets the rest of Logout continue off the UI thread, which
                // is why the later page change goes through BeginInvokeOnMainThread.
                await pnRegistrationService.DeregisterDeviceAsync().ConfigureAwait(false);
            }

            bool? registered = await pnRegistrationService.HasRegistrations();
            // Only an explicit false changes anything; a null answer leaves the notifications as
            // they are.
            if (registered.HasValue && registered == false)
            {
                // Selects the CAMP event notifications of this app's label, turns them off and
                // sends the whole set in one update.
                EventNotification[] notifs = UnitNotifications.Where(x => x.EventCode == "CAMP" && x.AppLabel == Label).ToArray();
                foreach (EventNotification item in notifs)
                {
                    item.IsEnabled = false;
                }

                await DataService.UpdateEventNotifications(notifs);
            }

            // Runs after the server calls, which still need UnitNotifications and the current data
            // service.
            ClearData();
            ContinueToLoginPage();
        }

        public void ClearData()
        {
            UserName = string.Empty;
            LocalStorageHelper.ClearData();
            Properties.Clear();
            // The mode is written again after LocalStorageHelper.ClearData, so the next start
            // keeps the current mode.
            LocalStorageHelper.AppMode = mode;
            Units = null;
            Messages = null;
            SelectedUnit = null;
            // With UserName empty IsLoggedIn is false, and the stored access token is dropped as
            // well.
            RequestHelper.AccessToken = null;
            UnitsRetrieved = DateTime.MinValue;

            // Only a demo client has test data to reset; other clients are left as they are.
            if (DataService.Remote is DemoClient demoClient)
            {
                demoClient.ResetTestData();
            }

            Instance.ClearPages();
        }

        /// <summary>
        /// Cached pages are dropped so the next session builds new ones instead of reusing old
        /// instances.
        /// </summary>
        private void ClearPages()
        {
            TabsPage = null;
            loginPage = null;
            pinPage = null;
            tAndcPage = null;
        }

        public async void ContinueToLoginOrPin(bool overrideChecks = false)
        {
            if (!overrideChecks)
            {
                // The || short-circuits: when an update is needed, the maintenance check is
                // skipped.
                if (await CheckForAppUpdate() || await IsInMaintenance())
                {
                    return;
                }
            }

            // The stored PIN picks the page: none means a full login, otherwise PIN entry.
            if (await LocalStorageHelper.GetAsync(SecureStorageKey.Pin.ToString()) == null)
            {
                if (loginPage == null)
                {
                    loginPage = new LoginPage();
                }

                MainPage = loginPage;
            }
            else
            {
                if (pinPage == null)
                {
                    pinPage = new PinPage(false);
                }

                MainPage = pinPage;
            }
        }

        public async Task ContinueToTabMenuPage()
        {
            // Update and maintenance pages block the tab menu; the method returns before any
            // server call.
            if (MainPage is UpdateAppPage || MainPage is MaintenancePage)
            {
                return;
            }

            IsSubscribedToNotifications = false;

            await AppViewModel.LoadCompany();

            // Without accepted terms the terms page is shown modally and this call never reaches
            // the tab page.
            if (!await DataService.HasAcceptedTandC())
            {
                await ShowTandCPage(ActivePage.Navigation, true);
                return;
            }

            if (CanUseNotifications)
            {
                // ConfigureAwait(false) may resume off the UI thread, so the page switch below is
                // posted to the main thread.
                IsSubscribedToNotifications = await pnRegistrationService.RefreshRegistrationAsync().ConfigureAwait(false);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (TabsPage == null)
                {
                    TabsPage = new CustomTabPage();
                }

                MainPage = TabsPage;
            });

            // Reset after the switch is queued, so time spent loading does not count as idle time.
            LastActivity = DateTime.UtcNow;
        }

        public void ContinueToLoginPage()
        {
            // Each page method here reuses its cached page, queues the switch on the UI thread and
            // resets LastActivity.
            if (loginPage == null)
            {
                loginPage = new LoginPage();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage = loginPage;
            });
            LastActivity = DateTime.UtcNow;
        }

        public void ContinueToEmailPage()
        {
            if (emailPage == null)
            {
                emailPage = new EmailPage();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage = emailPage;
            });
            LastActivity = DateTime.UtcNow;
        }

        public void ContinueToPinPage()
        {
            // Reset first: building the page raises property changes, which count as activity and
            // would otherwise call this method again while the page is still being built.
            LastActivity = DateTime.UtcNow;
            if (pinPage == null)
            {
                pinPage = new PinPage(false);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage = pinPage;
            });
        }

        public async Task ShowTandCPage(INavigation navigation, bool mustAcceptBeforeContinue)
        {
            if (tAndcPage == null)
            {
                tAndcPage = new TermsAndConditionsPage(mustAcceptBeforeContinue);
            }

            // The page is reused, so its busy flag and accept mode are reset on every show.
            tAndcPage.ViewModel.SetIsBusy(false);
            tAndcPage.SetMustAcceptBeforeContinue(mustAcceptBeforeContinue);

            // Pushes on ActivePage's navigation, so ActivePage must be set before this call.
            await Device.InvokeOnMainThreadAsync(() => ActivePage.Navigation.PushModalAsync(tAndcPage));
            LastActivity = DateTime.UtcNow;
        }

        public static async Task<bool> DisplayAlert(string source, string title, string message, string cancel, string accept = null)
        {
            if (Instance.ActivePage == null)
            {
                Logger.Log(LogType.Warning, "App.DisplayAlert." + source, "ActivePage == null, title:" + title + ", message:" + message);
            }

            // During tests no dialog is shown; the title is recorded and DisplayAlertReturnValue
            // answers once, falling back to true after a false.
            if (IsRunningTests)
            {
                App.TestAlert = title;
                if (DisplayAlertReturnValue == false)
                {
                    DisplayAlertReturnValue = true;
                    return false;
                }

                return true;
            }

            // With no accept button the alert can only be dismissed, so true is returned. Without
            // an active page the alert is skipped, and one with an accept button counts as declined.
            if (string.IsNullOrEmpty(accept))
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                        await (Instance.ActivePage?.DisplayAlert(title, message, cancel) ?? Task.CompletedTask));
            }
            else
            {
                bool result = false;
                await Device.InvokeOnMainThreadAsync(async () =>
                        result = await (Instance.ActivePage?.DisplayAlert(title, message, accept, cancel) ?? Task.FromResult(false)));
                return result;
            }

            return true;
        }

        public static async Task LoadUnitsAtOnce()
        {
            try
            {
                DateTime start = DateTime.UtcNow;
                // Online the units come from the server, offline from the local copy.
                IEnumerable<Unit> remoteUnits = IsConnected
                    ? await DataService.GetUnits()
                    : LocalStorageHelper.Units;
                
                UnitsRetrieved = DateTime.UtcNow;
                // A null result leaves Units as it was, though UnitsRetrieved has already been
                // updated.
                if (remoteUnits == null)
                {
                    return;
                }

                Units = new ObservableCollection<Unit>(remoteUnits);

                Logger.LogPerformance("LoadUnitsPerUnitId", start);
                if (IsConnected)
                {
                    // Only units with SoftwareImmobilizerEnabled are stored locally, so a later
                    // offline load sees just that subset.
                    LocalStorageHelper.SetUnits(Units.Where(x => x.SoftwareImmobilizerEnabled));
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown; Units keeps its previous value.
                Logger.Log(LogType.Exception, "BaseUnitViewModel/LoadUnitsAtOnce", e.ToString(), e);
            }
        }

        public void SetActivePage(Page page)
        {
            ActivePage = page;
        }

        /// <summary>
        /// Modals are pushed on MainPage's navigation. After one modal is popped, the next modal on
        /// top, or MainPage itself, becomes the active page.
        /// </summary>
        public async void CloseDetailsPage()
        {
            if (MainPage.Navigation.ModalStack.Count > 0)
                await MainPage.Navigation.PopModalAsync();

            // Checked again after the pop, since the stack may now be empty.
            if (MainPage.Navigation.ModalStack.Count > 0)
                SetActivePage(MainPage.Navigation.ModalStack.Last());
            else
                SetActivePage(this.MainPage);
        }

        /// <summary>
        /// Static shortcut that forwards to the running instance.
        /// </summary>
        public static async Task PushModal(Page page) => await Instance.PushModalAsync(page);

        public async Task PushModalAsync(Page page)
        {
            await MainPage.Navigation.PushModalAsync(page);
        }

        public async Task PopToRoot()
        {
            // Pops one modal at a time until the stack is empty, then makes TabsPage the active
            // page.
            while (MainPage.Navigation.ModalStack.Count > 0)
            {
                await MainPage.Navigation.PopModalAsync();
            }

            SetActivePage(TabsPage);
        }

        public event EventHandler PushNotificationRecieved;

        private void InitPushNotifications(string apiBaseUrl)
        {
            SetPushNotificationAvailability();

            // A new registration service replaces the previous one on each mode change.
            pnRegistrationService = new NotificationRegistrationService(apiBaseUrl);

            var pnActionService = new PushNotificationActionService();
            // The container factories return these same instances, so later resolves share them
            // with App.
            ServiceContainer.Register<IPushNotificationActionService>(() => pnActionService);
            ServiceContainer.Register(() => pnRegistrationService);
            // Incoming notifications reach PushNotificationReceived through this action service.
            pnActionService.PushNotificationReceived = PushNotificationReceived;
        }

        private void SetPushNotificationAvailability()
        {
            // Demo mode and the iOS simulator each disable notifications; when both apply, the
            // simulator reason is the one kept.
            CanUseNotifications = Mode != AppMode.Demo && !IsRunningOniOSSimulator;
            if (Mode == AppMode.Demo)
            {
                CantUseNotificationsReason = "Unavailable in Demo mode";
            }

            if (IsRunningOniOSSimulator)
            {
                CantUseNotificationsReason = "Unavailable on simulator";
            }
        }

        private async void PushNotificationReceived(Dictionary<string, string> data, bool handleAction)
        {
            try
            {
                Logger.Log(LogType.Info, "App.PushNotificationReceived", "data:" + JsonConvert.SerializeObject(data));

                // The event is raised on the UI thread so handlers can touch pages; the action
                // below runs without waiting for it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PushNotificationRecieved?.Invoke(this, EventArgs.Empty);
                });

                // handleAction decides whether the notification also navigates.
                if (handleAction)
                {
                    await HandleNotificationAction(data);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("App.PushNotificationReceived", e, "data:" + JsonConvert.SerializeObject(data));
            }
        }

        private void SetLocalMessages()
        {
            // A missing key or a non-string value leaves Messages untouched.
            if (!Properties.ContainsKey("Messages"))
            {
                return;
            }

            string json = Properties["Messages"] as string;
            if (json == null)
            {
                return;
            }

            Messages = JsonConvert.DeserializeObject<List<Message>>(json);
        }

        public async Task UpdateLocalMessages()
        {
            if (Messages == null)
            {
                return;
            }

            // Removed first because Add throws when the key already exists.
            if (Properties.ContainsKey("Messages"))
            {
                Properties.Remove("Messages");
            }

            string json = JsonConvert.SerializeObject(Messages);
            Properties.Add("Messages", json);

            // Persists the properties so the messages survive a restart.
            await SavePropertiesAsync();
        }

        public async Task ClearLocalMessages()
        {
            Messages = null;
            if (Properties.ContainsKey("Messages"))
            {
                Properties.Remove("Messages");
            }

            await SavePropertiesAsync();
        }

        ///<summary>
        /// Notification may contain the following actions:
        /// 1. Goto Position Details
        /// </summary>
        public async Task HandleNotificationAction(Dictionary<string, string> data)
        {
            try
            {
                Logger.Log(LogType.Info, "App.HandleNotificationAction", "HandleNotificationAction. data:" + JsonConvert.SerializeObject(data));

                // Notifications are ignored while logged out, so a tap after logout opens no page.
                if (!IsLoggedIn)
                {
                    return;
                }

                int messageId = data.GetInt("messageId");
                // A missing message id, read as -1, stops here with a warning.
                if (messageId == -1)
                {
                    Logger.Log(LogType.Warning, "App.HandleNotificationAction", "No MessageId found. data:" + JsonConvert.SerializeObject(data));
                    return;
                }

                int action = data.GetInt("action");
                int unitId = data.GetInt("itemid");
                int rideId = data.GetInt("rideid");
                // Action 1 with a unit id opens that unit's details, passing the ride id even when
                // it is -1; any other combination opens the message page.
                if (action == 1 && unitId != -1)
                {
                    await GotoUnitDetailsPage(unitId, rideId);

                    // The message is marked read only when the tab page and its message list
                    // exist.
                    if (TabsPage != null)
                    {
                        MessageListView messagesPage = TabsPage.GetView<MessageListView>();
                        if (messagesPage != null)
                        {
                            await messagesPage.ViewModel.SetMessageRead(messageId);
                        }
                    }
                    else
                    {
                        Logger.Log(LogType.Warning, "App.HandleNotificationAction", "HandleNotificationAction: TabsPage is null");
                    }
                }
                else
                {
                    GotoMessagePage(messageId);
                }
            }
            catch (Exception e)
            {
                // Errors are logged with empty context and not rethrown, since
                // PushNotificationReceived, an async void handler, awaits this method.
                Logger.LogException("App.HandleNotificationAction", e, "");
            }
        }
    }
}
