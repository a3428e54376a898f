/*
 * Tests offline mode in Demo by switching Connectivity's network access. Each test starts its own
 * app with Ui.LoginDemo or AppSession.Start rather than sharing a fixture. The first two tests end
 * by restoring Internet access. The theory stores a login before start-up, made of a name-only
 * JWT, a refresh token and an expiry time, with the network already off. It then checks that
 * expiry one day ago still logs in, while expiry three days ago leaves the login page shown.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 17: offline mode in Demo mode.
    /// </summary>
    public class OfflineJobTests
    {
        [Fact]
        public void Offline_OnlyTheOfflineTabsShow_AndBackOnlineTheAppIsOnlineAgain()
        {
            var app = Ui.LoginDemo();
            JobSteps.WaitForUnits(app);

            // Access is cut only after the units have loaded, so the offline views have data to
            // show.
            Connectivity.SetNetworkAccess(NetworkAccess.None);

            AppSession.WaitUntil(() => App.OfflineMode);
            var tabs = Ui.Get(() => app.TabsPage.FindByName<Grid>("Tabs"));
            var offlineTabs = Ui.Get(() => app.TabsPage.FindByName<Grid>("OfflineTabs"));
            AppSession.WaitUntil(() => offlineTabs.IsVisible && !tabs.IsVisible);
            // Only the tabs with index 0 and 1 appear in the offline bar.
            Assert.Equal(new[] { 0, 1 }, Ui.Get(() => offlineTabs.Children.OfType<BottomTabView>().Select(t => t.Index).ToArray()));
            var objects = JobSteps.OpenTab<UnitListView>(app).ViewModel;
            // The Objects tab still lists Group1 while offline.
            AppSession.WaitUntil(() => objects.GroupedUnits?.Any(u => u.IsGroup && u.UnitName == "Group1") == true);

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);

            AppSession.WaitUntil(() => !App.OfflineMode && tabs.IsVisible && !offlineTabs.IsVisible);
        }

        [Fact]
        public void Offline_ANotificationOpensTheMessagesViewThatHasNoOfflineTab()
        {
            var app = Ui.LoginDemo();
            JobSteps.WaitForUnits(app);
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            var offlineTabs = Ui.Get(() => app.TabsPage.FindByName<Grid>("OfflineTabs"));
            AppSession.WaitUntil(() => App.OfflineMode && offlineTabs.IsVisible);
            var messages = Ui.Get(() => app.TabsPage.GetView<MessageListView>());

            // The user taps a notification of a message.
            ServiceContainer.Resolve<IPushNotificationActionService>().PushNotificationReceived(new Dictionary<string, string> { ["messageId"] = "1" }, true);

            // The notification still brings up the messages view, though the offline bar has no
            // tab for it.
            AppSession.WaitUntil(() => app.ActiveView == messages && messages.IsVisible);
            Assert.Empty(Xamarin.Forms.Platform.Headless.Platform.Errors);
            // No offline tab is marked selected, since none of them belongs to Messages.
            Assert.DoesNotContain(Ui.Get(() => offlineTabs.Children.OfType<BottomTabView>().ToList()), t => t.IsSelected);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
        }

        [Theory]
        [InlineData(-1, true)]
        [InlineData(-3, false)]
        public void OfflineStart_TokensExpiredWithinTwoDays_StillLogIn(int expiredDaysAgo, bool loggedIn)
        {
            // The lambda runs before the app starts, so it starts with this stored login and no
            // network.
            var app = AppSession.Start(() =>
            {
                LocalStorageHelper.AppMode = AppMode.Demo;
                Preferences.Set(PreferenceKey.TestHasAcceptedTAndC.ToString(), true);
                var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("name", "Driver") }));
                SecureStorage.SetAsync("access_token", token).Wait();
                SecureStorage.SetAsync("refresh_token", "refresh").Wait();
                // expires_at is stored as UTC in the named preference store; expiredDaysAgo is
                // negative, so the expiry lies in the past.
                Preferences.Set("expires_at", DateTime.UtcNow.AddDays(expiredDaysAgo), "galdelin");
                Connectivity.SetNetworkAccess(NetworkAccess.None);
            });

            // Both cases show the login page first, for up to 15 s.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage, 15);
            var login = (LoginPage)Ui.Get(() => app.ActivePage);
            if (loggedIn)
            {
                AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
                Assert.True(App.OfflineMode);
                Assert.Equal("Driver", App.UserName);
            }
            else
            {
                // In the expired case, the test waits until the login attempt is no longer busy
                // before checking that the login page remains.
                AppSession.WaitUntil(() => !login.ViewModel.IsBusy);
                Assert.IsType<LoginPage>(Ui.Get(() => app.ActivePage));
            }
        }
    }
}
