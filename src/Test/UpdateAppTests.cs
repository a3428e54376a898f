/*
 * Checks the app-update gate by setting App.TestAppUpdateVersion as the minimum version and
 * calling App.Instance.CheckForAppUpdate for each case. A higher version must report an update and
 * show the update page. The current version, a five-part version string and null must each report
 * none. It then logs out and checks that a logged-out user can continue past the update page to
 * login, terms and the tabs.
 */
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace Galdelin.Valroren.Pro.Core.Test
{
    public class UpdateAppTests : BaseTest
    {
        public UpdateAppTests(string testName, TestType testType) : base(testName, testType)
        {
        }

        public async Task Run(int delay)
        {
            //Set a version above the current app version as the minimum version to make sure we get an update app available
            await GotoTab<Views.SettingsView>();
            App.TestAppUpdateVersion = VersionTracking.CurrentVersion + ".1";

            var updateAvailable = await App.Instance.CheckForAppUpdate();

            // The lambda returns the value already computed, so the outcome rests on the awaited
            // CheckForAppUpdate result above.
            await WaitUntil(() => {
                return updateAvailable;
            }, ToString(), $"There should be an update available. currentVersion:{VersionTracking.CurrentVersion}, miniumum version:{App.TestAppUpdateVersion}");

            await WaitForPage<UpdateAppPage>();

            //Set the current app version as the minimum version
            //to make sure there's no update app available
            App.TestAppUpdateVersion = VersionTracking.CurrentVersion ?? "";
            // A minimum equal to the current version must not count as an update.
            updateAvailable = await App.Instance.CheckForAppUpdate();

            await WaitUntil(() => {
                return !updateAvailable;
            }, ToString(), $"There should NOT be an update available. currentVersion:{VersionTracking.CurrentVersion}, miniumum version:{App.TestAppUpdateVersion}");

            // With no update required, the app is expected to move on to the login page.
            await WaitForPage<LoginPage>();


            // This five-part string is expected to report no update rather than throw.
            App.TestAppUpdateVersion = "1.1.1.1.1";
            updateAvailable = await App.Instance.CheckForAppUpdate();

            await WaitUntil(() => {
                return !updateAvailable;
            }, ToString(), $"There should NOT be an update available. currentVersion:{VersionTracking.CurrentVersion}, miniumum version:{App.TestAppUpdateVersion}");

            // null removes the test override, and the check must again report no update.
            App.TestAppUpdateVersion = null;
            updateAvailable = await App.Instance.CheckForAppUpdate();

            await WaitUntil(() =>
            {
                return !updateAvailable;

            }, ToString(), $"There should NOT be an update available. currentVersion:{VersionTracking.CurrentVersion}, miniumum version:{App.TestAppUpdateVersion}");


            await BypassUpdateAppWhenLoggedOutTest(delay);
        }

        /// <summary>
        /// Logs out, forces a required update, and checks that ContinueToLoginOrPin with
        /// overrideChecks still reaches the login page. It then completes the demo login and the
        /// terms step.
        /// </summary>
        private async Task BypassUpdateAppWhenLoggedOutTest(int delay)
        {
            await App.Instance.Logout(false);

            await Task.Delay(delay);

            App.TestAppUpdateVersion = VersionTracking.CurrentVersion + ".1";
            var updateAvailable = await App.Instance.CheckForAppUpdate();

            await WaitUntil(() =>
            {
                return updateAvailable;

            }, ToString(), "There should be an update available");

            await WaitForPage<UpdateAppPage>();

            await Task.Delay(delay);

            //Continue past the update page to the login

            App.Instance.ContinueToLoginOrPin(overrideChecks: true);

            // The update is still required here, yet the test expects the login page because of
            // the override in the call above.
            await WaitForPage<LoginPage>();

            LoginViewModel loginVM = (LoginViewModel)ActivePage.BindingContext;
            loginVM.LoginCommand.Execute(null);
            await Task.Delay(delay);
            await WaitForPage<TermsAndConditionsPage>();
            TermsAndConditionsViewModel termsConditionsVM = (TermsAndConditionsViewModel)ActivePage.BindingContext;
            termsConditionsVM.AcceptCommand.Execute(null);
            await WaitForPage<CustomTabPage>();
            // Ends on the settings tab after the demo login and the terms acceptance.
            await GotoTab<Views.SettingsView>();
        }
    }
}
