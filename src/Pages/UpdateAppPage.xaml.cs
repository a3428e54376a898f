/*
 * Shows an update prompt. Its button opens the platform's store page, while taps on a hidden
 * control go to SecretTapped, and a SecretOpened event with true skips ahead to login or PIN.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAppPage : BasePage<ViewModels.UpdateAppViewModel>
    {
        public UpdateAppPage()
        {
            InitializeComponent();

            SecretOpened += UpdateAppPage_SecretOpened;

            HiddenButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { SecretTapped(); }),
                NumberOfTapsRequired = 1,
            });
        }

        private void UpdateAppPage_SecretOpened(object? sender, bool open)
        {
            // A false value leaves the user on this page.
            if (open)
            {
                App.Instance.ContinueToLoginOrPin(true);
            }
        }

        private async void Update_Clicked(object sender, EventArgs e)
        {
            // iOS gets the App Store scheme and any other platform gets the Play web address.
            await Launcher.OpenAsync(Device.RuntimePlatform == "iOS" ? "itms-apps://apps.apple.com/app/idYOUR_APP_STORE_ID" : "http://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME");
        }
    }
}
