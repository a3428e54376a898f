/*
 * Runs the Prod-mode paths of the app end to end and asserts on what the app stores and on what
 * the tracking API and the sign-in server received. A test starts on a clean phone with the API
 * seeded, logs in through the browser sign-in, passes the terms, then runs each job through the
 * tabs. StartProd prepares the servers and lets a test change them before the app starts;
 * LoginProd and LoginToEmailPage build on it, and AcceptTerms closes a login. Restart keeps the
 * phone's storage, so a test that stores or alters tokens can check how the next start uses them.
 * TrackingApi.UnauthorizedCalls makes the next calls fail with 401 to drive the error paths.
 */
using System;
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
using Galdelin.Valroren.Pro.Core.Services;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Servers;
using Xamarin.Essentials;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// The jobs whose path differs in Prod mode (the mode the app starts in): the browser sign-in
    /// and its tokens, the e-mail page, push registration, the unauthorized path, and the data
    /// jobs through ValrorenClient, against the sign-in and tracking API stand-ins.
    /// </summary>
    public class ProdJobTests
    {
        [Fact]
        public void Login_ThroughTheBrowser_StoresTheTokensAndAfterTheTermsShowsTheTabs()
        {
            var app = LoginProd();

            // Exactly one browser sign-in was started, at the sign-in server's login path.
            Assert.Equal("/Account/Login", WebAuthenticator.Started.Single().AbsolutePath);
            Assert.Equal(SignIn.UserName, App.UserName);
            // The stored access token is one the sign-in server issued.
            Assert.True(SignIn.IsValidAccessToken(StoredTokens().access_token));
            Assert.Equal(5, app.TabsPage.Children.Count);
            // Kept on the phone: the terms shown from Settings offer Close, not Accept again.
            Assert.True(LocalStorageHelper.HasAcceptedTandC);
        }

        [Fact]
        public void Login_WithStoredTokens_ContinuesWithoutTheBrowser()
        {
            LoginProd();
            var token = StoredTokens().access_token;

            // Restart starts the app again on the same phone, so the tokens from the first login
            // are read back.
            var app = AppSession.Restart();

            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            // There is still only the one browser sign-in from the first login, because the stored
            // token was enough.
            Assert.Single(WebAuthenticator.Started);
            Assert.Equal(token, StoredTokens().access_token);
            Assert.Equal(SignIn.UserName, App.UserName);
        }

        [Fact]
        public void Login_WithTheTokenExpiringWithinTwoMinutes_RefreshesItFirst()
        {
            // The tokens last 100 seconds, which is under two minutes, so at the restart the token
            // counts as expiring and is refreshed before the app continues.
            LoginProd(() => SignIn.ExpiresIn = 100);
            var token = StoredTokens().access_token;

            var app = AppSession.Restart();

            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            Assert.Single(WebAuthenticator.Started);
            // A refreshed token differs from the stored one and is still valid.
            Assert.NotEqual(token, StoredTokens().access_token);
            Assert.True(SignIn.IsValidAccessToken(StoredTokens().access_token));
        }

        [Fact]
        public void Login_WhenTheRefreshIsRefused_StaysOnTheLoginPageUntilTheBrowserSignsIn()
        {
            LoginProd();
            var stored = StoredTokens();
            // The access token stays the same, the refresh token is one the server refuses, and
            // the tokens expire in 60 seconds, so the restart tries a refresh and the refresh
            // fails.
            StoreTokens(stored.access_token, "revoked", "60");

            var app = AppSession.Restart();

            // Waiting for IsBusy to clear lets the failed start-up attempt finish before the login
            // command runs.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage && !((LoginPage)app.ActivePage).ViewModel.IsBusy);
            // A refused refresh leaves the stored tokens as they were.
            Assert.Equal("revoked", StoredTokens().refresh_token);
            Ui.Execute(((LoginPage)app.ActivePage).ViewModel.LoginCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            // Two browser sign-ins were started: the first login and this one.
            Assert.Equal(2, WebAuthenticator.Started.Count);
            Assert.True(SignIn.IsValidAccessToken(StoredTokens().access_token));
        }

        [Fact]
        public void Login_OfflineWithATokenExpiredADayAgo_OpensTheOfflineTabs()
        {
            LoginProd();
            var stored = StoredTokens();
            // An expires_in of -86400 puts the expiry a day in the past, and with no network
            // access no refresh can be asked for.
            StoreTokens(stored.access_token, stored.refresh_token, "-86400");
            Connectivity.SetNetworkAccess(NetworkAccess.None);

            var app = AppSession.Restart();

            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            Assert.True(App.OfflineMode);
            // Offline, the expired token is kept, not cleared.
            Assert.Equal(stored.access_token, StoredTokens().access_token);
        }

        [Fact]
        public void EmailPage_WhenTheAccountHasNoAddress_ValidatesAndSavesIt()
        {
            var (app, email) = LoginToEmailPage();

            // This address is rejected once Save runs.
            Ui.Run(() => email.Email = "tester@galdelin");
            Ui.Execute(email.SaveEmailCommand);
            Assert.True(Ui.Get(() => email.IsInValidEmail));
            // Setting a valid address clears the flag before any save.
            Ui.Run(() => email.Email = "tester@galdelin.example");
            Assert.False(Ui.Get(() => email.IsInValidEmail));
            Ui.Execute(email.SaveEmailCommand);

            AcceptTerms(app);
            // The API received the saved address.
            Assert.Equal("tester@galdelin.example", TrackingApi.EmailAddress);
            Assert.True(LocalStorageHelper.HasEmailAddress);
        }

        [Fact]
        public void Terms_WhenTheApiRefusesTheCompanyOnce_LoadItAgainAndCanBeAccepted()
        {
            var (app, email) = LoginToEmailPage();
            Ui.Run(() => email.Email = "tester@galdelin.example");

            // The API refuses the address, then the company.
            TrackingApi.UnauthorizedCalls = 2;
            // Both refusals fall on this save and the terms that follow, and the terms then load
            // again.
            Ui.Execute(email.SaveEmailCommand);

            AcceptTerms(app);
            // The company's phone number comes from the seeded API, which shows that the terms
            // loaded after the refusals.
            Assert.Equal("+31000000000", App.AppViewModel.Company?.Phone);
        }

        [Fact]
        public void Push_LoginRegistersTheDevicesTokenAndLogoutDeregistersIt()
        {
            var app = LoginProd();
            var device = ServiceContainer.Resolve<IDeviceInstallationService>();

            // The installation is keyed by the device id and holds the device's push token and the
            // app label.
            var installation = TrackingApi.Installations[device.GetDeviceId()];
            Assert.Equal(device.Token, (string)installation["pushChannel"]);
            Assert.Equal(App.Label, (string)installation["applabel"]);
            Assert.True(App.IsSubscribedToNotifications);

            // Logging out from Settings deregisters the device before the login page shows.
            Ui.Execute(JobSteps.OpenTab<SettingsView>(app).ViewModel.LogoutCommand);

            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            Assert.Empty(TrackingApi.Installations);
            // The push token cached in secure storage is cleared as well.
            Assert.Null(CachedPushToken());
        }

        [Fact]
        public void Unauthorized_FromTheApiAndTheTesterTools_RefreshesTheTokenTwiceThenLogsOut()
        {
            // The tokens are short-lived, as in the refresh test.
            var app = LoginProd(() => SignIn.ExpiresIn = 100);
            var token = StoredTokens().access_token;

            // While a refresh runs, requests go out without a token and each 401 counts: the
            // start-up loads (units and their notifications, messages) end first.
            var home = app.TabsPage.GetView<HomeView>().ViewModel;
            var messages = JobSteps.OpenTab<MessageListView>(app).ViewModel;
            // The limit here is 20 because the start-up loads take longer. Until they end, a 401
            // from one of them would add to the count.
            AppSession.WaitUntil(() => home.GroupedUnits.Count > 0 && !home.IsBusy && messages.Messages != null && !messages.IsRefreshing, 20);

            // The API refuses the messages: the token is refreshed.
            TrackingApi.UnauthorizedCalls = 1;
            // One 401 from the messages load makes the app refresh the token.
            Ui.Execute(messages.PullToRefreshCommand);
            AppSession.WaitUntil(() => StoredTokens().access_token != token);
            // The new token becomes the baseline for the next refresh check.
            token = StoredTokens().access_token;

            var tools = JobSteps.OpenTesterTools(app);
            // The tester tools raise an unauthorized error inside the app. This second one in a
            // row again refreshes the token, with no alert.
            Ui.Execute(tools.ThrowUnauthorizedExceptionCommand);
            AppSession.WaitUntil(() => StoredTokens().access_token != token);
            Assert.Empty(Xamarin.Forms.Platform.Headless.Platform.Alerts);

            // The third time in a row the user is told and logged out.
            Ui.Execute(tools.ThrowUnauthorizedExceptionCommand);

            JobSteps.WaitForAlert("Authentication");
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            // Logging out removes the stored tokens.
            Assert.Null(StoredTokens());
            Assert.False(App.IsLoggedIn);
        }

        [Fact]
        public void Units_FromTheApi_ShowOnTheMapAndInTheObjectsList()
        {
            var app = LoginProd();
            var home = app.TabsPage.GetView<HomeView>().ViewModel;
            AppSession.WaitUntil(() => home.GroupedUnits.Count > 0 && !home.IsBusy, 20);

            // Groups come before their units, with My Objects first and then Group1. The five
            // units are the ones the API is seeded with.
            Assert.Equal(new[] { "My Objects", "Group1" }, Ui.Get(() => home.GroupedUnits.Select(u => u.UnitName).ToArray()));
            Assert.Equal(new[] { "Audi 0", "Audi 1", "Audi 3", "Audi 97", "Audi 98" }, Ui.Get(() => App.Units.Select(u => u.UnitName).ToArray()));

            // The first load creates each unit's CAMP notification, the second finds it (unit 1001 too).
            var loaded = App.UnitNotificationsRetrieved;
            // A second load runs through pull-to-refresh, and the retrieval count shows when it
            // has ended.
            Ui.Execute(home.PullToRefreshCommand);
            AppSession.WaitUntil(() => App.UnitNotificationsRetrieved > loaded && !home.IsBusy, 20);
            // Exactly one CAMP notification for unit 1001 shows that the second load found the one
            // the first load created instead of adding another.
            Assert.Single(App.UnitNotifications, n => n.UnitCode == "1001" && n.EventCode == "CAMP");
            Assert.Contains(App.UnitNotifications, n => n.UnitCode == "1001" && n.EventCode == "GI");
            // Units are opened by code, and the address comes from the API.
            var details = JobSteps.OpenUnit(app, "Code3");
            Assert.Equal("Industrieweg 7, Houten", Ui.Get(() => details.SelectedUnit.Address));
        }

        [Fact]
        public void Rides_PagedNewestFirst_AndAClassificationIsSavedByTheApi()
        {
            var app = LoginProd();
            var details = JobSteps.OpenUnit(app, "Code0");
            // The first page holds 20 rides, newest first, so ride 25 leads.
            Assert.Equal(20, Ui.Get(() => details.Rides.Count));
            Assert.Equal(25, Ui.Get(() => details.Rides.First().Id));

            Ui.Execute(details.LoadMoreCommand);
            // Load more adds the remaining 5 rides: 20 + 5 = 25.
            AppSession.WaitUntil(() => details.Rides.Count == 25);
            var ride = Ui.Get(() => details.Rides.First(r => r.Id == 25));
            // The row closes once the API has answered the save.
            var row = UnitDetailsJobTests.SwipeAndTap((UnitDetailsPage)Ui.Get(() => app.ActivePage), ride, details.SetPrivateTripCommand);
            AppSession.WaitUntil(() => !row.IsOpen);

            Ui.Execute(details.PullToRefreshCommand);
            // The refresh replaces the ride objects. Ride 25 leads again as a new instance, so its
            // type is read back from the API.
            AppSession.WaitUntil(() => details.Rides?.FirstOrDefault()?.Id == 25 && details.Rides.First() != ride);
            Assert.Equal(Core.Models.RideType.Private, Ui.Get(() => details.Rides.First().RideType));
        }

        [Fact]
        public void Messages_TheTestersNotificationIsSentAndItsMessageListedMarkedReadAndDeleted()
        {
            var app = LoginProd();
            // The tester tools need the units to be loaded first.
            AppSession.WaitUntil(() => App.Units?.Count > 0);
            var tools = JobSteps.OpenTesterTools(app);
            Ui.Execute(tools.SendMessageNotificationCommand);
            // Exactly one request was sent, and the send button is enabled again.
            AppSession.WaitUntil(() => TrackingApi.NotificationRequests.Count == 1 && tools.CanSendNotification);
            // The notification is tagged with the signed-in user's name.
            Assert.Equal(SignIn.UserName, (string)TrackingApi.NotificationRequests[0]["tags"][0]);

            var view = JobSteps.OpenTab<MessageListView>(app);
            var list = view.ViewModel;
            Ui.Execute(list.PullToRefreshCommand);
            // The refresh lists the one message that the notification created.
            AppSession.WaitUntil(() => list.FilteredMessages?.Count == 1 && !list.IsBusy);
            var message = Ui.Get(() => list.FilteredMessages.Single());
            Assert.Equal("Message", message.Title);

            // Marking the message read and deleting it both go through the API. The refresh after
            // the delete shows that the message is gone there too.
            Ui.Execute(list.SetMessageReadCommand, message);
            AppSession.WaitUntil(() => message.IsRead);
            Ui.Execute(list.DeleteMessageCommand, message);
            AppSession.WaitUntil(() => list.FilteredMessages.Count == 0 && !list.IsBusy);
            Ui.Execute(list.PullToRefreshCommand);
            AppSession.WaitUntil(() => !list.IsRefreshing && !list.IsBusy);
            Assert.Empty(Ui.Get(() => list.FilteredMessages.ToList()));
        }

        [Fact]
        public void Geofences_AnAddedGeofenceIsSavedAndDeletedThroughTheApi()
        {
            var app = LoginProd();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;
            // The API is seeded with three geofences.
            AppSession.WaitUntil(() => list.FilteredGeofences?.Count == 3);

            Ui.Execute(list.AddGeofenceCommand);
            AppSession.WaitUntil(() => app.ActivePage is GeofenceDetailsPage);
            var details = ((GeofenceDetailsPage)Ui.Get(() => app.ActivePage)).ViewModel;
            Ui.Run(() => details.GeofenceName = "Depot");
            // The unit selection is opened, Group1 and then Audi 0 are picked, and the selection
            // is closed. The saved geofence ends up with one unit notification, for Code0.
            Ui.Execute(details.ToggleSelectUnitsCommand);
            AppSession.WaitUntil(() => details.GroupedUnits?.Any(u => u.UnitName == "Group1") == true);
            Ui.Run(() => details.SelectedGeofenceUnit = details.GroupedUnits.First(u => u.UnitName == "Group1"));
            Ui.Run(() => details.SelectedGeofenceUnit = details.GroupedUnits.First(u => u.UnitName == "Audi 0"));
            Ui.Execute(details.ToggleSelectUnitsCommand);
            Ui.Execute(details.SaveCommand);

            AppSession.WaitUntil(() => !details.IsEditing && list.FilteredGeofences?.Count == 4);
            var saved = Ui.Get(() => list.FilteredGeofences.Single(g => g.Name == "Depot"));
            // The API assigns the saved geofence's id.
            Assert.NotEqual(0, saved.Id);
            Assert.Equal("Code0", saved.EventNotifications.Single().UnitCode);
            Ui.Execute(details.ClosePageCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            // The row goes before the API is asked; NoResults is raised once the delete has been answered.
            var deleted = false;
            // Records whether NoResults was raised, which marks the answered delete.
            list.PropertyChanged += (s, e) => deleted |= e.PropertyName == nameof(list.NoResults);
            Ui.Execute(list.DeleteGeofenceCommand, saved);
            AppSession.WaitUntil(() => deleted);
            Ui.Execute(list.PullToRefreshCommand);
            // A refresh from the API shows the three seeded geofences again.
            AppSession.WaitUntil(() => !list.IsRefreshing && list.FilteredGeofences?.Count == 3);
            Assert.DoesNotContain("Depot", Ui.Get(() => list.FilteredGeofences.Select(g => g.Name).ToList()));
        }

        [Fact]
        public void AwayMode_ASaveTheApiRefusesShowsTheStoredStateAgain()
        {
            var app = LoginProd();
            var home = app.TabsPage.GetView<HomeView>().ViewModel;
            AppSession.WaitUntil(() => home.GroupedUnits.Count > 0 && !home.IsBusy, 20);
            Ui.Run(() => home.SelectedUnit = App.Units.First(u => u.UnitName == "Audi 97"));
            // Audi 97 has away mode stored, and its end is kept to compare after the failed save.
            AppSession.WaitUntil(() => home.SelectedUnit?.EnhancedSurveillance != null && home.IsCloseSurveillanceEnabled);
            var endedOn = Ui.Get(() => home.SelectedUnit.EnhancedSurveillance.EndedOn);
            Ui.Execute(home.ToggleEditSurveillanceCommand);
            // The new end is two days ahead at 09:00.
            var until = DateTime.Today.AddDays(2).AddHours(9);
            Ui.Run(() =>
            {
                home.HasEnhancedSurveillanceEndDate = true;
                home.CloseSurveillanceUntilDate = until.Date;
                home.CloseSurveillanceUntilTime = until.TimeOfDay;
            });

            // One 401 makes the save fail.
            TrackingApi.UnauthorizedCalls = 1;
            Ui.Execute(home.SaveEnhancedSurveillanceCommand);

            JobSteps.WaitForAlert("Unable to save, try again");
            // Editing ends, and the stored end date and flag show again.
            AppSession.WaitUntil(() => !home.IsEditingSurveillance);
            Assert.Equal(endedOn, Ui.Get(() => home.SelectedUnit.EnhancedSurveillance.EndedOn));
            Assert.False(Ui.Get(() => home.HasEnhancedSurveillanceEndDate));
        }

        /// <summary>
        /// A clean phone on the login page, with the API seeded afresh and the sign-in server's
        /// tokens lasting an hour, then what the test sets.
        /// </summary>
        static App StartProd(Action onCleanPhone = null)
        {
            // The setup runs before the app starts. The API is reset and tokens are set to last
            // 3600 seconds, then onCleanPhone can override either, for example with ExpiresIn =
            // 100.
            var app = AppSession.Start(() =>
            {
                TrackingApi.Reset();
                SignIn.ExpiresIn = 3600;
                onCleanPhone?.Invoke();
            });
            // With nothing stored, Prod mode starts on the login page.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            return app;
        }

        /// <summary>
        /// Logs in as a user does in Prod mode: Login opens the browser at the sign-in server, then
        /// the terms are accepted, until the tabs show.
        /// </summary>
        static App LoginProd(Action onCleanPhone = null)
        {
            var app = StartProd(onCleanPhone);
            // Login opens the browser sign-in, and the terms follow.
            Ui.Execute(((LoginPage)app.ActivePage).ViewModel.LoginCommand);
            AcceptTerms(app);
            return app;
        }

        /// <summary>Logs in as an account without an e-mail address, which shows the e-mail page.</summary>
        static (App, EmailViewModel) LoginToEmailPage()
        {
            // An account without an e-mail address is sent to the e-mail page before the terms.
            var app = StartProd(() => TrackingApi.HasEmailAddress = false);
            Ui.Execute(((LoginPage)app.ActivePage).ViewModel.LoginCommand);
            AppSession.WaitUntil(() => app.ActivePage is EmailPage);
            return (app, ((EmailPage)app.ActivePage).ViewModel);
        }

        static void AcceptTerms(App app)
        {
            AppSession.WaitUntil(() => app.ActivePage is TermsAndConditionsPage);
            var terms = ((TermsAndConditionsPage)app.ActivePage).ViewModel;
            // Accept runs only once the terms can be accepted.
            AppSession.WaitUntil(() => terms.CanAccept);
            Ui.Execute(terms.AcceptCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
        }

        /// <summary>
        /// Blocks until the stored tokens are read; the result is null after a logout.
        /// </summary>
        static AccessTokenResult StoredTokens() => LocalStorageHelper.GetTokens().Result;

        /// <summary>
        /// Reads the push token cached in secure storage under this key.
        /// </summary>
        static string CachedPushToken() => SecureStorage.GetAsync("cached_device_token").Result;

        /// <summary>
        /// Tokens as the app stores them after a sign-in: expiring expiresIn seconds from now.
        /// </summary>
        static void StoreTokens(string accessToken, string refreshToken, string expiresIn) =>
            LocalStorageHelper.SaveTokens(new AccessTokenResult { access_token = accessToken, refresh_token = refreshToken, expires_in = expiresIn }).Wait();
    }
}
