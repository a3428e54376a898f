/*
 * Code-behind for the home screen that keeps a map and a grouped unit list in step with
 * HomeViewModel. The constructor subscribes to view model events, and appearing, map taps and
 * visible-region changes each start a background LoadUnits(false) call. When units finish loading,
 * the map is recentered at most once per 60 seconds, measured from lastMapLocationUpdate, which
 * region changes also refresh.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : BaseView<HomeViewModel>
    {
        public CustomMap Map => Map1;
        /// <summary>
        /// Null until the first recenter or region change; shared by ViewModel_UnitsLoaded and
        /// Map1_PropertyChanged to throttle recentering.
        /// </summary>
        private DateTime? lastMapLocationUpdate;

        public HomeView()
        {
            InitializeComponent();

            ViewModel.SelectedFilterUnitChanged += (s, shouldUpdateMapLocation) => SelectedFilterUnitChanged(shouldUpdateMapLocation);
            ViewModel.UnitsLoaded += ViewModel_UnitsLoaded;

            // Needed for correct panning on first search
            Map1.SetDefaultLocation();
        }

        private void ViewModel_UnitsLoaded(object sender, EventArgs e)
        {
            // Recenter only if this has never happened or the last update is over 60 seconds old;
            // a load finishing 30 s after a pan leaves the map where the user put it.
            if (!lastMapLocationUpdate.HasValue || DateTime.Now > lastMapLocationUpdate.Value.AddSeconds(60))
            {
                Map.UpdateMapLocation();
                lastMapLocationUpdate = DateTime.Now;
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            SearchFrame.Margin = SetSafeAreaTop(new Thickness(10, 20, 10, 10));
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The header row is a fixed base plus the top safe-area inset, 84 on iOS and 100
                // on Android; other platforms keep the height set in XAML.
                MainGrid.RowDefinitions[0].Height = new GridLength(84 + SafeAreaInset.Top);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                MainGrid.RowDefinitions[0].Height = new GridLength(100 + SafeAreaInset.Top);
            }

            ViewModel.OnAppearing();
            // Fire-and-forget, so appearing isn't blocked; exceptions from LoadUnits are not
            // observed here.
            _ = Task.Run(async () => await ViewModel.LoadUnits(false));
        }

        public void Map1_MapClicked(object sender, MapClickedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.ClearScreen();
                App.Instance.UpdateUserActivity();
                _ = Task.Run(async () => await ViewModel.LoadUnits(false));
            });
        }

        private void GotoMyLocation_Clicked(object sender, EventArgs e)
        {
            Map1.ToggleLocation();
        }

        private void ToggleMapTypeButton_Clicked(object sender, EventArgs e)
        {
            MapTypeButton.Text = Map1.ToggleMapType();
        }

        public void SelectedFilterUnitChanged(bool shouldUpdateMapLocation)
        {
            GroupedUnitsListView1.SelectedItem = null;
            if(shouldUpdateMapLocation)
                Map.UpdateMapLocation();
        }

        private void Map1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Panning or zooming counts as a location update, so the next UnitsLoaded within 60
            // seconds won't move the map away from the user's view.
            if (e.PropertyName == "VisibleRegion")
            {
                lastMapLocationUpdate = DateTime.Now;
                _ = Task.Run(async () => await ViewModel.LoadUnits(false));
            }
        }
    }
}
