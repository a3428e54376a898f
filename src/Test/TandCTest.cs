/*
 * Drives the terms-and-conditions page through a scripted sequence. It forces an acceptance
 * failure, detours through a failed and then successful login, accepts the terms, reopens the page
 * from settings and closes it, then checks the home screen state. It reads view models from
 * ActivePage and App.Instance.ActiveView and steers the app through App flags such as
 * TestAcceptTAndCFailed, TestAuthenticationFailed and DisplayAlertReturnValue. Each step waits for
 * the page or condition the previous step should produce. Run assumes the app is on, or moving to,
 * the terms page when it starts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Galdelin.Valroren.Pro.Core.Models;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.ViewModels;
using System.Resources;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class TandCTest : BaseTest
    {
        public TandCTest(string testName, TestType testType) : base(testName,testType)
        {
        }

        public async Task Run(int delay)
        {
            await WaitForPage<TermsAndConditionsPage>();

            TermsAndConditionsViewModel vm = (TermsAndConditionsViewModel)ActivePage.BindingContext;

            // Makes acceptance fail until the flag is cleared below, so both accept attempts
            // before Login show the failure alert.
            App.TestAcceptTAndCFailed = true;

            await WaitUntil(() => { return vm.CanAccept; }, ToString(), "CanAccept == true");

            await Task.Delay(delay);
            //fail accepting T&C
            App.DisplayAlertReturnValue = false;

            // The failure alert is answered with false. The flag is still set, so the second
            // accept below also fails, and the test then expects the login page.
            vm.AcceptCommand.Execute(null);

            // CanAccept drops to false while the accept runs and returns to true after the
            // failure; the next waits check both states.
            await WaitUntil(() => { return vm.CanAccept == false; }, ToString(), "CanAccept should be false while accepting T&C");

            await WaitUntil(() => { return App.TestAlert == AppResources.TermsAndConditions; }, ToString(), $"{AppResources.AcceptFailure} message should be displayed when accepting T&C fails");
            await WaitUntil(() => { return vm.CanAccept; }, ToString(), $"CanAccept should be true");

            //Succeed accepting T&C
            vm.AcceptCommand.Execute(null);

            await WaitUntil(() => { return vm.CanAccept == false; }, ToString(), "CanAccept should be false while accepting T&C");
            // This second attempt still fails because TestAcceptTAndCFailed is still true.
            await WaitUntil(() => { return App.TestAlert == AppResources.TermsAndConditions; }, ToString(), $"{AppResources.AcceptFailure} message should be displayed when accepting T&C");


            // Login ends on a new terms page, so the view model is read again from the page on
            // screen.
            await Login(delay);
            vm = (TermsAndConditionsViewModel)ActivePage.BindingContext;

            // Cleared only once the second terms page is on screen, so this acceptance succeeds
            // and leads to the tab page.
            App.TestAcceptTAndCFailed = false;

            await WaitUntil(() => { return vm.CanAccept; }, ToString(), "CanAccept == true");

            await Task.Delay(delay);

            vm.AcceptCommand.Execute(null);

            await WaitForPage<CustomTabPage>();
            // By the time the tab page shows, the app is expected to have set HasUnsafeArea.
            await Assert(App.HasUnsafeArea != null, "App.HasUnsafeArea should NOT be null");

            await Task.Delay(delay);

            await GotoTab<SettingsView>();

            var settingsVm = (SettingsViewModel)App.Instance.ActiveView.BindingContext;
            // Reopens the terms from the settings tab to check that closing the page returns to
            // the tabs instead of logging out.
            settingsVm.ShowTermsAndConditionsCommand.Execute(null);

            await WaitForPage<TermsAndConditionsPage>();

            vm = (TermsAndConditionsViewModel)ActivePage.BindingContext;
            vm.ClosePageCommand.Execute(null);

            await WaitUntil(() => { return App.Instance.ActivePage is CustomTabPage; }, ToString(), "Active page should be CustomTabPage after closing TermsAndConditionPage");

            await Task.Delay(delay);

            await GotoTab<HomeView>();

            await Task.Delay(delay);

            var homeVm = (HomeViewModel)App.Instance.ActiveView.BindingContext;

            // Final demo-state checks: no units are selected, the user is logged in, and the name
            // is the "Demo" value that Authenticate sets in demo mode.
            await Assert(homeVm.GroupedUnits.Count(b => b.IsSelected), 0, "0 units should be selected");
            await Assert(App.IsLoggedIn, "User should be logged in");
            await Assert(App.UserName == "Demo", "User Email should be Demo. Actual: " + App.UserName);

            await Task.Delay(delay);
        }

        /// <summary>
        /// Fails one login through App.TestAuthenticationFailed, which Authenticate turns into
        /// Failed in demo mode. It waits for the authentication alert, clears the flag, logs in
        /// again, and waits for the terms page.
        /// </summary>
        private async Task Login(int delay)
        {
            await WaitForPage<LoginPage>();

            LoginViewModel vm = (LoginViewModel)ActivePage.BindingContext;

            await Task.Delay(delay);

            App.TestAuthenticationFailed = true;

            //Fail authenticate
            vm.LoginCommand.Execute(null);

            await WaitUntil(() => { return App.TestAlert == AppResources.Authentication; }, ToString(), $"{AppResources.AuthenticationFailure} message should be displayed when authentication fails");
            App.TestAuthenticationFailed = false;

            //Succeed authenticate
            vm.LoginCommand.Execute(null);

            await WaitForPage<TermsAndConditionsPage>();
        }
    }
}
