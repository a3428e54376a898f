/*
 * A four-digit PIN screen that either unlocks the app or sets a new stored PIN, depending on the
 * constructor flag. Taps push digits onto a stack, and the fourth digit triggers ProcessPin, which
 * plays the dot animation and dispatches on the state field to unlock, record a new PIN or confirm
 * it. In unlock mode the constructor first checks the session, online or through the offline
 * token. OnAppearing also offers fingerprint or face authentication when the device has it. Wrong
 * unlock PINs use up a stored attempt counter, and the app logs out when it reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Localization;

namespace Galdelin.Valroren.Pro.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PinPage : BasePage<PinViewModel>
	{
        /// <summary>
        /// Current step of the flow; it picks which handler ProcessPin calls and is reset by
        /// InitState each time the page appears.
        /// </summary>
        private PinState state;
        /// <summary>
        /// Digits entered so far, never more than pinLength; it is emptied by ClearPin.
        /// </summary>
        private Stack<int> enteredNumbers;
        private const int pinLength = 4;
        /// <summary>
        /// First entry of a new PIN, kept until ConfirmPin compares the second entry against it.
        /// </summary>
        private string newPin;
        /// <summary>
        /// Set by SetUI from storage; a null stored value means no PIN exists yet.
        /// </summary>
        private bool hasPin;
        /// <summary>
        /// Becomes true once the current PIN has been verified in setting mode, so SetPin stops
        /// asking for it.
        /// </summary>
        private bool isAuthenticatedWithPin;
        private bool isSettingPin;

        public string TitleText => TitleLabel.Text;
        public string AttemptsText => AttemptsLabel.Text;

        /// <summary>
        /// Token source for the active biometric prompt, replaced on each attempt; it cancels the
        /// prompt after 10 seconds.
        /// </summary>
        private CancellationTokenSource _cancel;
        private bool _initialized;

        public PinPage(bool setPin)
        {
            this.InitializeComponent();
            enteredNumbers = new Stack<int>();
            this.isSettingPin = setPin;
            this.newPin = string.Empty;

            // Unlock mode checks the session at once; the call is async void and not awaited, so
            // the page keeps building while it runs.
            if (!this.isSettingPin)
                this.TryAuthenticate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // SetUI and SetFingerprint are async void and not awaited, so storage reads and the
            // biometric prompt run alongside each other after InitState has fixed the state.
            this.InitState();
            this.SetUI();
            this.SetFingerprint();

            // The grid margin is adjusted on Android only, while the mode indicator and close
            // button below get it on every platform.
            if (Device.RuntimePlatform == "Android")
                this.MainGrid.Margin = this.SetSafeAreaTop(new Thickness(0d));

            this.AppModeIndicator.Margin = this.SetSafeAreaTop(new Thickness(0d));
            this.CloseButton.Margin = this.SetSafeAreaTop(new Thickness(0d));
        }

        private void InitState()
        {
            if (this.isSettingPin)
                state = PinState.IsSettingPin;
            else
                state = PinState.IsAuthenticatingWithPin;

            // Clears the busy flag that a successful biometric result sets before navigating away.
            this.ViewModel.IsBusy = false;
        }

        private async void TryAuthenticate()
        {
            this.IsBusy = true;
            AuthenticationResult authenticated;

            // Online: authenticate against the service. Offline: check the stored offline token.
            if (App.IsConnected)
                authenticated = await App.AuthenticationService.Authenticate();
            else
                authenticated = await App.AuthenticationService.CheckOfflineTokenAvailability();

            // Any result other than Success, online or offline, sends the user to the login page.
            if (authenticated != AuthenticationResult.Success)
            {
                App.Instance.ContinueToLoginPage();
            }

            this.IsBusy = false;
        }

        private async void SetFingerprint()
        {
            // Biometrics are offered only when unlocking, never while setting a PIN.
            if(this.state != PinState.IsAuthenticatingWithPin)
                return;

            if (!this._initialized)
                this._initialized = true;

            var fingerprintType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

            // With no biometric type available, the button is left as the XAML defines it and no
            // prompt opens.
            if (fingerprintType == AuthenticationType.None)
                return;

            this.FingerprintButton.IsVisible = !this.isSettingPin;
            // One icon glyph is shown for fingerprint and another for any other biometric type.
            this.FingerprintButton.Text = fingerprintType == AuthenticationType.Fingerprint ? "\uf577" : "\uf13e";
            // The prompt opens automatically on appearing; the button lets the user reopen it.
            await this.AuthenticateWithTouchOrFace($"{Localization.AppResources.Unlock} {AppInfo.Name}");
        }

        private async Task AuthenticateWithTouchOrFace(string reason, string cancel = null, string fallback = null, string tooFast = null)
        {
            try
            {
                // Disposing the previous source before replacing it keeps repeated taps from
                // stacking live timers.
                this._cancel?.Dispose();
                this._cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                var dialogConfig = new AuthenticationRequestConfiguration(AppInfo.Name, reason)
                {
                    CancelTitle = cancel,
                    FallbackTitle = fallback, // iOS only
                    AllowAlternativeAuthentication = false, // Android only - we don't allow system passcode to be used here for authentication as we are already using offline token for authentication.
                    ConfirmationRequired = false // iOS only
                };
                dialogConfig.HelpTexts.MovedTooFast = tooFast; // Android only

                var result = await CrossFingerprint.Current.AuthenticateAsync(dialogConfig, this._cancel.Token);
                // Marks the view model busy before the result is handled; success navigates away,
                // failure clears the flag in SetAuthenticateResult.
                this.ViewModel.IsBusy = true;
                await Task.Delay(100);
                await this.SetAuthenticateResult(result);
            }
            catch (Exception ex)
            {
                // Errors, including cancellation by the timeout, are logged and not rethrown
                // because the callers are async void.
                App.Logger.LogException(nameof(PinPage)+"."+nameof(AuthenticateWithTouchOrFace), ex, "");
            }
            finally
            {
                // Runs on every outcome, so any digits typed while the prompt was open are
                // discarded.
                this.ClearPin();
            }
        }

        private async void Fingerprint_Tapped(object sender, EventArgs e)
        {
            await AuthenticateWithTouchOrFace($"{Localization.AppResources.Unlock} {AppInfo.Name}");
        }

        private async Task SetAuthenticateResult(FingerprintAuthenticationResult result)
        {
            var authenticated = result.Authenticated;
            if (authenticated)
            {
                this.IndicateCorrectEnteredPin();
                await App.Instance.ContinueToTabMenuPage();
            }
            else
            {
                this.IndicateIncorrectEnteredPin();
                this.ViewModel.IsBusy = false;
            }
        }

        private async void SetUI()
        {
            // Chooses the title: a stored PIN in setting mode asks for the current PIN first and
            // then, once isAuthenticatedWithPin is set, for the new one; unlock mode asks for the
            // PIN; with no stored PIN it always asks for a new one.
            var pin = await LocalStorageHelper.GetAsync(SecureStorageKey.Pin.ToString());
            this.hasPin = pin != null;

            if (this.hasPin && this.isSettingPin && this.isAuthenticatedWithPin)
                this.TitleLabel.Text = Localization.AppResources.EnterNewPin;
            else
            {
                if (this.hasPin && this.isSettingPin)
                    this.TitleLabel.Text = Localization.AppResources.EnterCurrentPin;
                else
                {
                    if (this.hasPin && !this.isSettingPin)
                        this.TitleLabel.Text = Localization.AppResources.EnterPin;
                    else
                        this.TitleLabel.Text = Localization.AppResources.EnterNewPin;
                }
            }

            // Shows the keypad and stops the spinner, undoing what a correct PIN in
            // AuthenticateWithPin does before SetUI is called again.
            ScrollView1.IsVisible = true;
            ActivityIndicator1.IsRunning = false;

            // If not setting pin, such as for unlocking etc, we don't show the close button.
            this.CloseButton.IsVisible = this.isSettingPin;

            await this.SetPinAttemptsText();
        }

        private async Task SetPinAttemptsText()
        {
            var pinAttemptsRemaining = await LocalStorageHelper.GetPinAttempts();
            // Only counts of 2 and 1 show a message; 3 or more, 0 or any other value blank the
            // label.
            switch (pinAttemptsRemaining)
            {
                case 2:
                {
                    this.AttemptsLabel.Text = string.Format(AppResources.AttemptsRemaining, pinAttemptsRemaining);
                    break;
                }
                case 1:
                {
                    this.AttemptsLabel.Text = string.Format(AppResources.AttemptRemaining, pinAttemptsRemaining);
                    break;
                }
                default:
                {
                    this.AttemptsLabel.Text = string.Empty;
                    break;
                }
            }
        }

        private void Number_Tapped(object sender, EventArgs e)
        {
            // The button text is the digit itself; int.Parse throws if a button without a number
            // uses this handler.
            var key = int.Parse(((Button)sender).Text);
            this.NumberTapped(key);
        }

        public async void NumberTapped(int number)
        {
            // A fifth tap is ignored, so after the fourth digit input stops until the stack is
            // cleared.
            if(enteredNumbers.Count < pinLength)
                enteredNumbers.Push(number);
            else return;

            this.UpdatePinUI();

            // Reaching exactly four digits starts processing once, on the tap that completed the
            // PIN.
            if (this.enteredNumbers.Count == pinLength)
            {
                await this.ProcessPin();
            }
        }

        private void PinDelete_Tapped(object sender, EventArgs e)
        {
            // Delete does nothing when no digit has been entered, nor once all four are in and
            // the PIN is being processed, so that it is processed only once.
            if (enteredNumbers.Count > 0 && enteredNumbers.Count < pinLength)
                enteredNumbers.Pop();
            else return;

            this.UpdatePinUI();
        }

        private async Task ProcessPin()
        {
            // Enumerating a Stack yields the last push first, so taps 1, 2, 3, 4 join to "4321";
            // SetPin builds newPin the same way, so entries are compared in the same order.
            string enteredPin = string.Join("", enteredNumbers);

            // The mask animation finishes before any check runs.
            await this.AnimatePin();

            switch (this.state)
            {
                case PinState.IsAuthenticatingWithPin:
                {
                    await this.AuthenticateWithPin(enteredPin);
                    break;
                }
                case PinState.IsSettingPin:
                {
                    await this.SetPin(enteredPin);
                    break;
                }
                case PinState.IsConfirmingPin:
                {
                    await this.ConfirmPin(enteredPin);
                    break;
                }
            }
        }

        private void UpdatePinUI()
        {
            this.ClearPinUI();

            // Fills the dots from the left according to the count; a count of 0 leaves all four
            // cleared.
            switch (this.enteredNumbers.Count)
            {
                case 1:
                {
                    Pin1.BackgroundColor = Styles.ButtonColor;
                    break;
                }
                case 2:
                {
                    Pin1.BackgroundColor = Styles.ButtonColor;
                    Pin2.BackgroundColor = Styles.ButtonColor;
                    break;
                }
                case 3:
                {
                    Pin1.BackgroundColor = Styles.ButtonColor;
                    Pin2.BackgroundColor = Styles.ButtonColor;
                    Pin3.BackgroundColor = Styles.ButtonColor;
                    break;
                }
                case 4:
                {
                    Pin1.BackgroundColor = Styles.ButtonColor;
                    Pin2.BackgroundColor = Styles.ButtonColor;
                    Pin3.BackgroundColor = Styles.ButtonColor;
                    Pin4.BackgroundColor = Styles.ButtonColor;
                    break;
                }
            }
        }

        private void ClearPinUI()
        {
            this.Pin1.BackgroundColor = Color.Transparent;
            this.Pin2.BackgroundColor = Color.Transparent;
            this.Pin3.BackgroundColor = Color.Transparent;
            this.Pin4.BackgroundColor = Color.Transparent;
            this.Pin1.BorderColor = Styles.ButtonColor;
            this.Pin2.BorderColor = Styles.ButtonColor;
            this.Pin3.BorderColor = Styles.ButtonColor;
            this.Pin4.BorderColor = Styles.ButtonColor;
        }

        private void ClearPin()
        {
            this.enteredNumbers.Clear();
            this.ClearPinUI();
            // Resets the offset the shake animation may have left on the dot row.
            this.EnteredNumbersLayout.TranslationX = 0;
        }

        private void IndicateIncorrectEnteredPin()
        {
            this.Pin1.BackgroundColor = Styles.Red;
            this.Pin2.BackgroundColor = Styles.Red;
            this.Pin3.BackgroundColor = Styles.Red;
            this.Pin4.BackgroundColor = Styles.Red;
            this.Pin1.BorderColor = Styles.Red;
            this.Pin2.BorderColor = Styles.Red;
            this.Pin3.BorderColor = Styles.Red;
            this.Pin4.BorderColor = Styles.Red;
        }

        private void IndicateCorrectEnteredPin()
        {
            this.Pin1.BackgroundColor = Styles.Green;
            this.Pin2.BackgroundColor = Styles.Green;
            this.Pin3.BackgroundColor = Styles.Green;
            this.Pin4.BackgroundColor = Styles.Green;
            this.Pin1.BorderColor = Styles.Green;
            this.Pin2.BorderColor = Styles.Green;
            this.Pin3.BorderColor = Styles.Green;
            this.Pin4.BorderColor = Styles.Green;
        }

        private async Task AuthenticateWithPin(string enteredPin)
        {
            var pin = await LocalStorageHelper.GetAsync(SecureStorageKey.Pin.ToString());
            // With no stored PIN nothing matches, so any entry counts as wrong.
            if ((pin != null) && (pin.Equals(enteredPin)))
            {
                this.IndicateCorrectEnteredPin();
                
                // A correct PIN restores the full attempt count.
                await LocalStorageHelper.ResetPinAttemptsRemaining();
                
                // Leave some time for the animation to happen.
                await Task.Delay(150);

                this.ScrollView1.IsVisible = false;
                ActivityIndicator1.IsRunning = true;

                // In setting mode a correct current PIN only unlocks the next step: state stays
                // IsSettingPin, so the next four digits reach SetPin, which now records them as
                // the new PIN.
                if (this.isSettingPin)
                {
                    this.isAuthenticatedWithPin = true;
                    this.ClearPin();
                    this.SetUI();
                }
                else
                {
                    await App.Instance.ContinueToTabMenuPage();
                }
            }

            // Incorrect Pin code.
            else
            {
                this.Shake();
                
                // Wrong entries in setting mode use up attempts too; when the counter returns 0
                // the app logs out, otherwise the remaining count is shown.
                if(await LocalStorageHelper.DeductPinAttemptsRemaining() == 0)
                    await App.Instance.Logout(true);
                else
                    await this.SetPinAttemptsText();
            }
        }

        private async Task SetPin(string enteredPin)
        {
            // An existing PIN must be verified before a new one is accepted, so the first entry is
            // treated as the current PIN.
            if (this.hasPin && !this.isAuthenticatedWithPin)
            {
                await this.AuthenticateWithPin(enteredPin);
                return;
            }
            
            newPin = string.Join("", enteredNumbers);
            // Moves to confirmation; the next four digits go to ConfirmPin.
            this.state = PinState.IsConfirmingPin;
            this.ClearPin();
            this.TitleLabel.Text = Localization.AppResources.ConfirmPin;
        }

        private async Task ConfirmPin(string enteredPin)
        {
            // Example: entering 1234 twice builds "4321" both times, matches, stores it and closes
            // the page after 1.5 seconds.
            if (newPin.Equals(enteredPin))
            {
                this.IndicateCorrectEnteredPin();
                
                await LocalStorageHelper.SetPin(newPin);
                TitleLabel.Text = $"{Localization.AppResources.SetPin} {Localization.AppResources.Completed}";
                await Task.Delay(1500);
                App.Instance.CloseDetailsPage();
            }
            else
            {
                // On a mismatch the flow restarts at the first entry, but isAuthenticatedWithPin
                // stays set, so the current PIN is not asked for again.
                this.Shake();
                TitleLabel.Text = Localization.AppResources.EnterNewPin;
                newPin = string.Empty;
                state = PinState.IsSettingPin;
            }
        }

        protected void Shake()
        {
            this.IndicateIncorrectEnteredPin();
            // Stops any running shake so a new one starts from rest.
            this.EnteredNumbersLayout.AbortAnimation("shake");

            this.EnteredNumbersLayout.Animate(
                "shake",
                (arg) =>
                {
                    // sin(4πt) over t from 0 to 1 gives two full swings, moving the row up to 10
                    // units each way.
                    var temp = Math.Sin(4 * Math.PI * arg);

                    this.EnteredNumbersLayout.TranslationX = 10 * temp;
                },
                length: 16 * 1000 / 64,
                easing: Easing.Linear,
                finished: (arg1, arg2) =>
                {
                    // Clears the digits and resets the red dots when the shake ends, so the next
                    // entry starts empty.
                    this.ClearPin();
                });

        }

        private async Task AnimatePin()
        {
            // Each mask fades in and out for 100 ms, one dot after another: 4 × 200 = 800 ms in
            // total.
            uint milsDelay = 100;

            await this.Pin1Mask.FadeTo(1, milsDelay);
            await this.Pin1Mask.FadeTo(0, milsDelay);

            await this.Pin2Mask.FadeTo(1, milsDelay);
            await this.Pin2Mask.FadeTo(0, milsDelay);

            await this.Pin3Mask.FadeTo(1, milsDelay);
            await this.Pin3Mask.FadeTo(0, milsDelay);

            await this.Pin4Mask.FadeTo(1, milsDelay);
            await this.Pin4Mask.FadeTo(0, milsDelay);
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Not awaited; the button is shown only in setting mode.
            Navigation.PopModalAsync();
        }
    }
}
