/*
 * Code-behind for the settings screen. Taps on the version label go to the base view's
 * SecretTapped, and the SecretOpened event passes its flag to the view model to show or hide test
 * controls. Each appearance refreshes the PIN settings and then sets the margins.
 */
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Services;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Controls;

using Galdelin.Valroren.Pro.Core.Models;
using Device = Xamarin.Forms.Device;

namespace Galdelin.Valroren.Pro.Core.Views
{
    public partial class SettingsView : BaseView<SettingsViewModel>
    {
        public SettingsView ()
        {
            InitializeComponent ();

            SecretOpened += SettingsPage_SecretOpened;
            // Each single tap runs the command; any counting of taps happens inside SecretTapped.
            AppVersionLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(()=>SecretTapped()), NumberOfTapsRequired = 1 });
        }

        private void SettingsPage_SecretOpened(object sender, bool open)
        {
            ViewModel.ShowTestControls(open);
        }

        private void HandleSecretTap()
        {
            SecretTapped();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.UpdatePinSettingsUI();
            ViewModel.OnAppearing();
            // The layout starts from a 20-unit inset on every side and the mode indicator from
            // none, before SetSafeAreaTop adjusts each.
            Layout.Margin = SetSafeAreaTop(new Thickness(20));
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));
        }
    }
}
