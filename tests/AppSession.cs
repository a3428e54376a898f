using System;
using System.IO;
using System.Reflection;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Helpers;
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
        public static App Start(Action onCleanPhone = null)
        {
            Head.StartServers(Path.Combine(AppContext.BaseDirectory, "TestData")).GetAwaiter().GetResult();
            EssentialsStandIn.Reset();
            Platform.ClearStoredProperties();
            Platform.Reset();
            Platform.Output = null;
            onCleanPhone?.Invoke();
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
            Ui.Run(ForgetPreviousApp);
            return Head.StartApp();
        }

        /// <summary>
        /// A new process starts without the statics a previous App left: its data service (the
        /// next App builds it, and the authentication and push services, for its mode), the mode
        /// shown, the user, the request token, and the units and messages it loaded and when.
        /// </summary>
        private static void ForgetPreviousApp()
        {
            typeof(App).GetField("DataService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(App).GetField("appViewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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
            Assert.True(Platform.WaitUntil(condition, TimeSpan.FromSeconds(seconds)), "timed out");
        }
    }
}
