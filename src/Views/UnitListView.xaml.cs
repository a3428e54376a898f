/*
 * Page for the unit list: on appearing, it adjusts the search frame and mode indicator margins
 * through SetSafeAreaTop, then forwards to the view model; tapped units are deselected.
 */
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitListView : BaseView<UnitListViewModel>
    {
        public UnitListView()
        {
            InitializeComponent();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            SearchFrame.Margin = SetSafeAreaTop(new Thickness(10, 20, 10, 10));
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));

            ViewModel.OnAppearing();
        }

        private void Unit_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection right after a tap keeps the row from staying highlighted.
            GroupedUnitsListView1.SelectedItem = null;
        }
    }
}
