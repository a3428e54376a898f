/*
 * Code-behind for the geofence list page: each time the page appears it loads geofences, resets
 * two margins through SetSafeAreaTop, then runs the view model's appearing logic; a tap hands the
 * tapped item's geofence to the view model.
 */
using System;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeofenceListView : BaseView<GeofenceListViewModel>
    {
        public GeofenceListView()
        {
            InitializeComponent();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            
            ViewModel.InitGeofences();

            // Margins are reset on every appearance.
            SearchFrame.Margin = SetSafeAreaTop(new Thickness(10, 20, 10, 10));
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));
            
            ViewModel.OnAppearing();
        }
        

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A non-Geofence tap parameter throws InvalidCastException; a null parameter passes
            // through as null.
            ViewModel.SetSelectedGeofence((Geofence) ((TappedEventArgs) e).Parameter);
        }
    }
}
