/*
 * Builds the XAML-defined view, then binds it to the application view model exposed statically as
 * App.AppViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Markup;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppModeIndicator : ContentView
    {
        public AppModeIndicator()
        {
            InitializeComponent();
            BindingContext = App.AppViewModel;
        }
    }
}
