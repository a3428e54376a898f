using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Host;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Headless;
using Xunit;

// The platform, the stand-ins and App hold static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Starts the app as the head joins it, on a clean phone: the servers stand-in (once, on the
    /// small workbook in TestData), the device stand-ins reset, then a new App.
    /// </summary>
    public static class AppSession
    {
        private static readonly FieldInfo OfflineModeHandlers = typeof(App).GetField(nameof(App.ChangeOfflineMode), BindingFlags.NonPublic | BindingFlags.Static);

        public static App Start(Action onCleanPhone = null)
        {
            Head.StartServers(Path.Combine(AppContext.BaseDirectory, "TestData")).GetAwaiter().GetResult();
            EssentialsStandIn.Reset();
            Platform.ClearStoredProperties();
            Platform.Reset();
            Platform.Output = null;
            onCleanPhone?.Invoke();
            WaitUntilPreviousAppIsQuiet();
            Ui.Run(ForgetPreviousApp);
            return Head.StartApp();
        }

        /// <summary>
        /// Closes the app and starts it again on the same phone: what it stored is kept.
        /// </summary>
        public static App Restart()
        {
            Platform.Reset();
            Platform.Output = null;
            WaitUntilPreviousAppIsQuiet();
            Ui.Run(ForgetPreviousApp);
            return Head.StartApp();
        }

        /// <summary>
        /// A closed app's unit loads (the map's load after login takes ~15 s in Demo mode) would go
        /// on writing App's statics (UnitsRetrieved throttles the next app's load for 30 s, the
        /// units' IsSelected, notifications through the next app's data service): wait until the
        /// previous app's unit view models have finished loading, then close them, before forgetting it.
        /// A logout drops the tabs but not their loads: the maps of dropped tabs are found through
        /// App.ChangeOfflineMode, which each map's view model listens to.
        /// </summary>
        private static void WaitUntilPreviousAppIsQuiet()
        {
            var loading = typeof(BaseUnitViewModel).GetField("isloadingUnits", BindingFlags.NonPublic | BindingFlags.Instance);
            var viewModels = Ui.Get(() => (App.Instance?.TabsPage?.Children
                .Select(c => c.GetType().GetProperty("ViewModel")?.GetValue(c)) ?? Enumerable.Empty<object>())
                .Concat(OfflineModeHandlers.GetValue(null) is Delegate handlers ? handlers.GetInvocationList().Select(h => h.Target) : Enumerable.Empty<object>())
                .OfType<BaseUnitViewModel>().Distinct().ToList());
            WaitUntil(() => viewModels.All(vm => !(bool)loading.GetValue(vm)), 30);
            // The map's re-centre on the loaded units starts a reload; closed, it returns at once.
            viewModels.ForEach(vm => loading.SetValue(vm, true));
        }

        /// <summary>
        /// A new process starts without the statics a previous App left: its data service (the
        /// next App builds it, and the authentication and push services, for its mode), the mode
        /// shown, the view models listening for offline mode, the user, the request token, and the
        /// units and messages it loaded and when.
        /// </summary>
        private static void ForgetPreviousApp()
        {
            typeof(App).GetField("DataService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(App).GetField("appViewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            OfflineModeHandlers.SetValue(null, null);
            App.UserName = null;
            RequestHelper.AccessToken = null;
            App.Units = null;
            App.UnitsRetrieved = default;
            App.UnitNotifications = null;
            App.UnitNotificationsRetrieved = default;
            App.Messages = null;
            App.SelectedUnit = null;
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            Assert.True(Holds(condition, seconds), "timed out");
        }

        /// <summary>
        /// Whether the condition holds within the time. The app changes some collections off the
        /// main thread (what HomeView, MessageListViewModel and UnitDetailsPage load in Task.Run):
        /// a check that meets one while it changes checks again at the next poll.
        /// </summary>
        public static bool Holds(Func<bool> condition, int seconds) => Platform.WaitUntil(() =>
        {
            try { return condition(); }
            catch (InvalidOperationException) { return false; }
        }, TimeSpan.FromSeconds(seconds));
    }
}
