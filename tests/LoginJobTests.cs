/*
 * Drives app start and the login screen: Demo start through the splash, the hidden mode tabs on
 * the version label, the forced terms page with a failing accept, and the main-thread rule for the
 * terms page. Each test starts a fresh app with AppSession.Start, and some set the stored AppMode
 * in a lambda that runs before start. The static App.TestAcceptTAndCFailed switch is reset in
 * finally so later tests accept normally.
 */
using System.Threading;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>Start, the hidden mode switch and the forced terms, in Demo mode.</summary>
    public class LoginJobTests
    {
        [Fact]
        public void Start_InDemoMode_ChecksTheWorkbookThenShowsTheLogin()
        {
            // The lambda sets the stored mode before the app starts.
            var app = AppSession.Start(() => LocalStorageHelper.AppMode = AppMode.Demo);

            // The splash is shown first, while the workbook is being checked.
            Assert.IsType<Splash>(Platform.ShownPage);
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            Assert.Equal(AppMode.Demo, app.Mode);
            Assert.Contains(OnScreen.All<Button>(app.ActivePage), b => b.Text == "Demo" && b.IsVisible);
            // No alerts means the workbook check passed.
            Assert.Empty(Platform.Alerts);
        }

        [Fact]
        public void Login_EightQuickTapsShowTheModeTabsAndALateTapHidesThem()
        {
            // No mode is set here, so the app runs in Prod, asserted at the end.
            var app = AppSession.Start();
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            var page = (LoginPage)app.ActivePage;
            var version = page.FindByName<Label>("AppVersionLabel");
            var modes = page.FindByName<TabsControl>("TabsControl1");
            Assert.False(modes.IsVisible);

            // Seven quick taps are not enough.
            Ui.Tap(version, 7);
            Assert.False(modes.IsVisible);
            // The eighth tap shows the mode tabs.
            Ui.Tap(version);
            AppSession.WaitUntil(() => modes.IsVisible);

            // A tap starts a new count; one that comes more than a second after it hides the tabs.
            Ui.Tap(version);
            // More than the one-second window, so the next tap hides the tabs.
            Thread.Sleep(1100);
            Ui.Tap(version);
            AppSession.WaitUntil(() => !modes.IsVisible);
            // Showing and hiding the tabs leaves the mode at Prod.
            Assert.Equal(AppMode.Prod, app.Mode);
        }

        [Fact]
        public void Terms_ShownForcedAndAFailedAcceptAsksToStayOrLogOut()
        {
            var terms = ToTermsInDemo(out var app);
            var pdf = OnScreen.First<PdfWebView>(terms);
            AppSession.WaitUntil(() => pdf.FilePath != null);
            // The file starts with the PDF signature "%PDF".
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(pdf.FilePath), 0, 4));
            // Makes every accept fail until finally resets it.
            App.TestAcceptTAndCFailed = true;
            try
            {
                // Cancel answers "stay": the terms page remains.
                Platform.AnswerAlert = alert => alert.Cancel;
                Ui.Execute(terms.ViewModel.AcceptCommand);
                var stay = OnScreen.WaitForAlert("Privacy policy");
                Assert.Equal(("Unable to accept, try again.", "Logout", "Cancel"), (stay.Message, stay.Accept, stay.Cancel));
                // The page can be accepted again and is still the one shown.
                AppSession.WaitUntil(() => terms.ViewModel.CanAccept);
                Assert.Same(terms, Platform.ShownPage);

                // Accept answers "Logout".
                Platform.AnswerAlert = alert => alert.Accept;
                Ui.Execute(terms.ViewModel.AcceptCommand);
                // Skips the first alert and waits for the second.
                OnScreen.WaitForAlert("Privacy policy", 1);
                AppSession.WaitUntil(() => Platform.ShownPage is LoginPage && app.ActivePage is LoginPage);
                Assert.False(App.IsLoggedIn);
            }
            finally
            {
                App.TestAcceptTAndCFailed = false;
            }
        }

        [Fact]
        public void Terms_AreShownFromTheMainThreadAndThePageIsNoLongerBusyOnceShown()
        {
            var app = AppSession.Start(() => LocalStorageHelper.AppMode = AppMode.Demo);
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            // The page is built on the UI thread.
            var terms = Ui.Get(() => new TermsAndConditionsPage());
            var pdf = OnScreen.First<PdfWebView>(terms);
            var offMainThread = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Records each property changed off the main thread.
            System.ComponentModel.PropertyChangedEventHandler record = (s, e) =>
            {
                if (!Platform.IsMainThread) offMainThread.Enqueue(e.PropertyName);
            };
            terms.PropertyChanged += record;
            pdf.PropertyChanged += record;

            // The push also runs on the UI thread.
            Ui.Run(() => app.ActivePage.Navigation.PushModalAsync(terms));

            AppSession.WaitUntil(() => pdf.FilePath != null && !terms.IsBusy);
            Assert.Empty(offMainThread);
        }

        /// <summary>Demo login as in Ui.LoginDemo, up to the forced terms page.</summary>
        static TermsAndConditionsPage ToTermsInDemo(out App app)
        {
            app = AppSession.Start(() => LocalStorageHelper.AppMode = AppMode.Demo);
            // An out parameter cannot be captured in a lambda, so a copy is used in the waits.
            var started = app;
            AppSession.WaitUntil(() => started.ActivePage is LoginPage);
            Ui.Execute(((LoginPage)app.ActivePage).ViewModel.LoginCommand);
            // The terms page is forced after the Demo login; the wait ends once Accept is enabled.
            AppSession.WaitUntil(() => started.ActivePage is TermsAndConditionsPage page && page.ViewModel.CanAccept);
            return (TermsAndConditionsPage)OnScreen.Read(() => started.ActivePage);
        }
    }
}
