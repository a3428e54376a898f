/*
 * Walks the PIN flow of the settings tab: it clears any existing PIN, sets 0000, changes it to
 * 1111 and then enters the wrong current PIN until the app shows the login page. Each step opens
 * PinPage through the settings PinCommand and taps digits straight on the page, checking the title
 * and attempt text after every four-digit entry. The steps depend on the PIN the previous step
 * left, so Run must keep this order; vm is set in Run and used by every step.
 */
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class PinTests : BaseTest
    {
        private SettingsViewModel vm;

        public PinTests(string testName, TestType testType)
            : base(testName, testType)
        { }


        public async Task Run(int delay)
        {
            await GotoTab<SettingsView>();
            await WaitForView<SettingsView>();
            vm = (SettingsViewModel)App.Instance.ActiveView.BindingContext;

            if (LocalStorageHelper.HasPin)
            {
                // Check dat de button het element "change pin" toont als er een pin is ingesteld (en de app de pin nog kan checken)
                await Assert(vm.PinButtonText, AppResources.ChangePin);

                // Disabling the PIN is expected to turn the button back to SetPin, which the next
                // check requires on both branches.
                vm.IsPinEnabled = false;
                await Task.Delay(delay);
            }

            await Assert(vm.PinButtonText, AppResources.SetPin);
            await SetPin(delay);
            await Task.Delay(delay);
            await Assert(vm.PinButtonText, AppResources.ChangePin);
            await Task.Delay(delay);

            await ChangePin(delay);
            await Task.Delay(delay);

            await ChangePinIncorrect(delay);
        }

        private async Task SetPin(int delay)
        {
            // Every step opens PinPage this way and casts ActivePage, so it must run while the
            // settings view is active.
            vm.PinCommand.Execute(null);
            await WaitForPage<PinPage>();
            var pinPage = (PinPage)ActivePage;
            await Task.Delay(delay);
            await Assert(pinPage.TitleText, AppResources.EnterNewPin);

            // EnterPin's default digit gives 0000, entered once and then confirmed once.
            await EnterPin(pinPage);

            await Assert(pinPage.TitleText, AppResources.ConfirmPin);

            await EnterPin(pinPage);

            await Assert(pinPage.TitleText, AppResources.SetPin + " " + AppResources.Completed);
            await Task.Delay(2000);
        }

        private async Task ChangePin(int delay)
        {
            vm.PinCommand.Execute(null);
            await WaitForPage<PinPage>();
            await Task.Delay(delay);
            var pinPage = (PinPage)ActivePage;
            await Task.Delay(delay);
            // A timeout is left to the Assert below, which reports the title at that time.
            await WaitUntil(() => pinPage.TitleText == AppResources.EnterCurrentPin, ToString(), "pinPage.TitleText should be " + AppResources.EnterCurrentPin, showErrorOnTimeout: false);
            await Assert(pinPage.TitleText, AppResources.EnterCurrentPin);

            // The current PIN is still 0000 from SetPin; the new one becomes 1111 through digit 1.
            await EnterPin(pinPage);

            await Assert(pinPage.TitleText, AppResources.EnterNewPin);

            await EnterPin(pinPage, 1);

            await Assert(pinPage.TitleText, AppResources.ConfirmPin);

            await EnterPin(pinPage, 1);

            await Assert(pinPage.TitleText, AppResources.SetPin + " " + AppResources.Completed);
            await Task.Delay(2000);
        }

        private async Task ChangePinIncorrect(int delay)
        {
            vm.PinCommand.Execute(null);
            await WaitForPage<PinPage>();
            await Task.Delay(delay);
            var pinPage = (PinPage)ActivePage;
            await Task.Delay(delay);
            await Assert(pinPage.TitleText, AppResources.EnterCurrentPin);
            // No attempt text is shown before a wrong entry.
            await Assert(pinPage.AttemptsText, "");

            // 0000 is now wrong, since ChangePin set 1111, so the title stays on EnterCurrentPin
            // and 2 attempts remain.
            await EnterPin(pinPage);

            await Assert(pinPage.TitleText, AppResources.EnterCurrentPin);
            await Assert(pinPage.AttemptsText, string.Format(AppResources.AttemptsRemaining, 2));

            // Sluiten en niet naar LoginPage
            pinPage.ViewModel.ClosePageCommand.Execute(null);
            // Closing without further input must keep the counter: on reopening the page still
            // shows 2 attempts.
            await Task.Delay(1000);

            vm.PinCommand.Execute(null);
            await WaitForPage<PinPage>();
            await Task.Delay(delay);

            pinPage = (PinPage)ActivePage;

            await Assert(pinPage.TitleText, AppResources.EnterCurrentPin);
            await Assert(pinPage.AttemptsText, string.Format(AppResources.AttemptsRemaining, 2));

            await EnterPin(pinPage);

            await Assert(pinPage.TitleText, AppResources.EnterCurrentPin);
            // With one attempt left the singular AttemptRemaining text is used instead of
            // AttemptsRemaining.
            await Assert(pinPage.AttemptsText, string.Format(AppResources.AttemptRemaining, 1));

            // The third wrong entry uses up the attempts.
            await EnterPin(pinPage);

            // Close PinPage and went to LoginPage
            await WaitForPage<LoginPage>();
        }

        /// <summary>
        /// digit is tapped four times, so the PIN is that digit repeated, for example 0000 or 1111.
        /// </summary>
        private async Task EnterPin(PinPage pinPage, int digit = 0)
        {
            for (var i = 0; i < 4; i++)
            {
                // Taps are 200 ms apart and a 1500 ms pause follows, about 2.3 s per entry;
                // callers check the title right after, so this pause is all the time the page gets
                // to switch.
                await Task.Delay(200);
                pinPage.NumberTapped(digit);
            }

            await Task.Delay(1500);
        }
    }
}
