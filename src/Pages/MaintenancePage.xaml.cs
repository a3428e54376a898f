/*
 * Shows a maintenance schedule's text and wires a single-tap gesture on a hidden button to
 * SecretTapped; when SecretOpened reports true, the app continues to login or PIN.
 */
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaintenancePage : BasePage<MaintenanceViewModel>
	{
		public MaintenancePage(MaintenanceSchedule maintenance)            
        {
            InitializeComponent();

            SecretOpened += MaintenancePage_SecretOpened;

			HiddenButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SecretTapped()), NumberOfTapsRequired = 1 });

			MaintenanceText.Text = maintenance.MaintenanceText;
        }

		private void MaintenancePage_SecretOpened(object sender, bool open)
		{
			// A false report is ignored, so the maintenance screen stays in place.
			if (open)
				App.Instance.ContinueToLoginOrPin(true);
		}
    }
}
