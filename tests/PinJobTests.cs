/*
 * Drives the PIN settings and the PIN lock through the running app in Demo mode by running
 * commands, typing digits on the PIN page and waiting on what the screen and storage show. The
 * helpers at the end hold the shared steps. SetPinFromSettings runs the dialogue that sets a PIN
 * and confirms it, and WaitForPinPage waits for the PIN page with a given title.
 * StartLockedWithPin1111 prepares the phone so that the app opens on the lock. Each step waits
 * through AppSession.WaitUntil, so the next step runs only once the app has reached the state the
 * test expects.
 */
using System;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 13's PIN settings and job 14, the PIN lock, in Demo mode.
    /// </summary>
    public class PinJobTests
    {
        [Fact]
        public void PinSettings_SetChangeAndDisable()
        {
            var app = Ui.LoginDemo();
            var view = JobSteps.OpenTab<SettingsView>(app);
            var settings = view.ViewModel;
            // The PIN button is found by the text the view model gives it before any PIN exists,
            // because that text changes later.
            var button = OnScreen.First<Button>(view, b => b.Text == settings.PinButtonText);
            // The switch is the first one under the button's parent, so both are read from the
            // same row.
            var toggle = OnScreen.First<Switch>((Element)button.Parent);
            // This text is kept to check that the button returns to it once the PIN is turned off.
            var setText = Ui.Get(() => button.Text);

            // Straight after the PIN page closes, Settings shows the new state.
            SetPinFromSettings(app, settings, "1234");
            Assert.Equal(("Change PIN", true), Ui.Get(() => (button.Text, toggle.IsToggled)));

            // With a PIN stored, the same command first asks for the current PIN, then for the new
            // one twice.
            Ui.Execute(settings.PinCommand);
            var page = WaitForPinPage(app, "Please enter your current 4-digit PIN.");
            JobSteps.EnterPin(page, "1234");
            WaitForTitle(page, "Enter your new 4-digit PIN.");
            JobSteps.EnterPin(page, "5678");
            WaitForTitle(page, "Re-enter your new PIN");
            JobSteps.EnterPin(page, "5678");
            // The app is back on the tabs once the second entry matched the first.
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            Assert.Equal("8765", SecureStorage.GetAsync(SecureStorageKey.Pin.ToString()).Result);

            // Turning the switch off through the view model removes the PIN. The wait checks the
            // stored flag, the button text and the switch together.
            Ui.Run(() => settings.IsPinEnabled = false);
            JobSteps.WaitForAlert("Share detailed PIN by e-mail.");
            AppSession.WaitUntil(() => !LocalStorageHelper.HasPin && button.Text == setText && !toggle.IsToggled);
        }

        [Fact]
        public void PinLock_AfterInactivity_UnlocksWithThePin_ThenWithTheFingerprint()
        {
            var app = Ui.LoginDemo();
            var settings = JobSteps.OpenTab<SettingsView>(app).ViewModel;
            SetPinFromSettings(app, settings, "1234");

            // The phone lies unused for longer than ShowPinAfter, then the user taps a tab.
            app.LastActivity = DateTime.UtcNow - App.ShowPinAfter;
            JobSteps.OpenTab<HomeView>(app);
            var page = WaitForPinPage(app, "Please enter your 4-digit PIN code.");
            JobSteps.EnterPin(page, "1234");
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            // FingerprintStandIn is set through the type, so the setting is shared by all tests.
            // Here it reports a fingerprint sensor that accepts, so the lock opens without digits.
            FingerprintStandIn.Type = AuthenticationType.Fingerprint;
            FingerprintStandIn.Accepts = true;
            try
            {
                app.LastActivity = DateTime.UtcNow - App.ShowPinAfter;
                JobSteps.OpenTab<SettingsView>(app);
                // The PIN page has to appear and then close by itself, with no digits typed.
                AppSession.WaitUntil(() => app.ActivePage is PinPage);
                AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
                // A recorded request shows that the fingerprint was asked for.
                Assert.NotEmpty(FingerprintStandIn.Requests);
            }
            finally
            {
                // The reset is in finally so that a failed assert does not leave the accepting
                // fingerprint on for later tests.
                FingerprintStandIn.Type = AuthenticationType.None;
                FingerprintStandIn.Accepts = false;
            }
        }

        [Fact]
        public void WrongPins_CountDown_AndTheLastOneLogsOut()
        {
            // The app opens locked with PIN 1111, so each 0000 below is a wrong entry.
            var page = StartLockedWithPin1111(out var app);

            JobSteps.EnterPin(page, "0000");
            AppSession.WaitUntil(() => page.AttemptsText == "2 attempts remaining");
            // Digits typed before the dots clear are not taken, so each retry waits for them.
            WaitForClearedDots(page);
            JobSteps.EnterPin(page, "0000");
            AppSession.WaitUntil(() => page.AttemptsText == "More attempts remaining");
            WaitForClearedDots(page);
            JobSteps.EnterPin(page, "0000");

            // The third wrong entry logs out and removes both the PIN flag and the stored PIN.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            Assert.False(LocalStorageHelper.HasPin);
            Assert.Null(SecureStorage.GetAsync(SecureStorageKey.Pin.ToString()).Result);
        }

        [Fact]
        public void WrongPin_DeleteAndADigitWhileItIsChecked_CostOneAttempt()
        {
            var page = StartLockedWithPin1111(out _);
            // The delete key is found by its text on the keypad.
            var delete = OnScreen.First<Button>(page, b => b.Text == "\uf55a");

            JobSteps.EnterPin(page, "0000");
            // The delete and the digit come while the wrong 0000 is still being checked.
            OnScreen.Click(delete);
            JobSteps.EnterPin(page, "1");

            AppSession.WaitUntil(() => page.AttemptsText == "2 attempts remaining");
            WaitForClearedDots(page);
            // The text must not move off that value afterwards, so the delete and the digit typed
            // during the check did not start a second wrong attempt.
            Assert.False(AppSession.Holds(() => page.AttemptsText != "2 attempts remaining", 2));
            // The stored count is of attempts left: 3 at the start, so 2 after the one wrong
            // entry.
            Assert.Equal(2, LocalStorageHelper.GetPinAttempts().Result);
        }

        /// <summary>Starts the app in Demo mode with the stored PIN 1111: it opens locked.</summary>
        static PinPage StartLockedWithPin1111(out App app)
        {
            // The setup runs on a clean phone before the app starts. Demo mode, the HasPin flag
            // and PIN 1111 in secure storage make the app open on the lock. The store is awaited
            // with Wait because the setup is synchronous.
            app = AppSession.Start(() =>
            {
                LocalStorageHelper.AppMode = AppMode.Demo;
                Preferences.Set(PreferenceKey.HasPin.ToString(), true);
                SecureStorage.SetAsync(SecureStorageKey.Pin.ToString(), "1111").Wait();
            });
            return WaitForPinPage(app, "Please enter your 4-digit PIN code.");
        }

        static void SetPinFromSettings(App app, SettingsViewModel settings, string pin)
        {
            // Without a stored PIN, the command asks for a new PIN and then for the same PIN
            // again.
            Ui.Execute(settings.PinCommand);
            var page = WaitForPinPage(app, "Enter your new 4-digit PIN.");
            JobSteps.EnterPin(page, pin);
            WaitForTitle(page, "Re-enter your new PIN");
            JobSteps.EnterPin(page, pin);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            // The switch on Settings must show the PIN as on as well.
            AppSession.WaitUntil(() => settings.IsPinEnabled);
        }

        static PinPage WaitForPinPage(App app, string title)
        {
            // The page type is awaited first and the title second, because the same page moves
            // through several titles.
            AppSession.WaitUntil(() => app.ActivePage is PinPage);
            var page = (PinPage)Ui.Get(() => app.ActivePage);
            WaitForTitle(page, title);
            return page;
        }

        /// <summary>The keypad takes digits again once the shake has cleared the red dots.</summary>
        static void WaitForClearedDots(PinPage page) =>
            AppSession.WaitUntil(() => page.FindByName<Frame>("Pin1").BackgroundColor == Color.Transparent);

        static void WaitForTitle(PinPage page, string title) => AppSession.WaitUntil(() => page.TitleText == title);
    }
}
