using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class LoginPage : BasePage<LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();
            InitNavigation();
            // Only the version label is rebound to the app-wide view model; its sibling
            // company-name label keeps the page's LoginViewModel context and takes only its Color
            // from the app-wide view model.
            AppVersionLabel.BindingContext = App.AppViewModel;

            // The secret toggle only shows or hides the tab switch bound to IsAppModeVisible.
            SecretOpened += (s, open) =>
            {
                ViewModel.IsAppModeVisible = open;
            };

            AppVersionLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    SecretTapped();
                }),
                NumberOfTapsRequired = 1
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplied on every appearance, starting from zero instead of the XAML margin of 20.
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));
        }
    }
}
