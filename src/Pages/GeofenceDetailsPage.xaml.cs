/*
 * Shows the selected geofence on a map as a red, partly transparent circle with a small 5 m ring
 * marking its centre, and redraws it when the view model reports a changed geofence or leaves
 * location-update mode. While IsUpdatingLocation is true, the shapes are removed and every change
 * of the map's visible region writes the region's centre back to the geofence position. The
 * geofence's position therefore follows the on-screen crosshair as the user pans. OnAppearing
 * applies safe-area offsets before the first draw.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class GeofenceDetailsPage : BasePage<GeofenceDetailsViewModel>
    {
        private Circle circle;
        private Circle center;

        public Controls.CustomMap Map => Map1;

        public GeofenceDetailsPage()
        {
            InitializeComponent();
            ViewModel.GeofenceChanged += (s, e) => LoadGeofence();
            ViewModel.IsUpdatingLocationChanged += ViewModel_IsUpdatingLocationChanged;
            // Resetting the selection right away keeps list rows from staying highlighted after a
            // tap.
            GroupedUnitsListView1.ItemSelected += (s, e) => GroupedUnitsListView1.SelectedItem = null;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));
            CloseButton.Margin = SetSafeAreaTop(new Thickness(0));
            // With an unsafe area, the bottom inset is added to the offsets, e.g. inset 34 and
            // close button height 50 give 34 + 50 + 10 = 94 of bottom padding.
            if (App.HasUnsafeArea == true)
            {
                EditControls.Padding = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom + BottomCloseButton.HeightRequest + 10);
                EditButton.Margin = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom + BottomCloseButton.HeightRequest + 10);
                CrossHairH.Margin = new Thickness(0, App.SafeAreaInset.VerticalThickness, 0, 0);
                CrossHairV.Margin = new Thickness(0, App.SafeAreaInset.VerticalThickness, 0, 0);
                SelectUnitsFrame.Margin = new Thickness(20, 20 + App.SafeAreaInset.VerticalThickness, 20, 20);
                MapButtons.Margin = new Thickness(10, 10, 10, App.SafeAreaInset.VerticalThickness);
                BottomCloseButton.Margin = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom);
            }
            else
            {
                EditControls.Padding = new Thickness(0, 0, 0, BottomCloseButton.HeightRequest + 10);
                EditButton.Margin = new Thickness(0, 0, 0, BottomCloseButton.HeightRequest + 10);
            }
            LoadGeofence();
        }

        public void ClearMapElements()
        {
            if (Map1.MapElements == null)
                return;
            // Removes the first element until none remain; a null collection means there is
            // nothing to clear.
            while (Map1.MapElements.Any())
                Map1.MapElements.Remove(Map1.MapElements[0]);
        }

        private void ViewModel_IsUpdatingLocationChanged(object sender, bool isUpdatingLocation)
        {
            // On entering update mode, the shapes are cleared and the map is centred on the
            // geofence while keeping the current zoom radius. Any other case, including a missing
            // geofence or region, falls back to a full redraw.
            if (isUpdatingLocation && ViewModel.SelectedGeofence != null && Map1.VisibleRegion != null)
            {
                ClearMapElements();
                Map1.MoveToRegion(MapSpan.FromCenterAndRadius(ViewModel.SelectedGeofence.Position, Map1.VisibleRegion.Radius));
            }
            else
                LoadGeofence();
        }


        private void LoadGeofence()
        {
            ClearMapElements();
            if (ViewModel?.SelectedGeofence == null)
                return;
            // In update mode no shapes are drawn; the map is sent to the user's location instead.
            if (ViewModel?.IsUpdatingLocation == true)
            {
                Map1.SetUserlocation();
                return;
            }
            string hex = Styles.RedHex;
            this.circle = new Circle()
            {
                Center = ViewModel.SelectedGeofence.Position,
                Radius = new Distance(ViewModel.SelectedGeofence.Radius),
                StrokeColor = Color.FromHex(hex),
                StrokeWidth = Device.RuntimePlatform == Device.iOS ? 2 : 4,
                FillColor = Color.FromHex(Styles.WithOpacity(hex, 40))
            };
            this.center = new Circle()
            {
                Center = ViewModel.SelectedGeofence.Position,
                Radius = new Distance(5),
                StrokeColor = Color.FromHex(hex),
                StrokeWidth = 1,
                FillColor = Color.Transparent
            };
            Map1.MapElements.Add(circle);
            Map1.MapElements.Add(center);
            // The span radius is twice the geofence radius, e.g. 200 m gives 400 m, so the whole
            // circle fits with margin around it.
            Map1.MoveToRegion(MapSpan.FromCenterAndRadius(circle.Center, Distance.FromMeters(circle.Radius.Meters * 2)));
        }

        private void Map1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Map1.VisibleRegion))
            {
                // Only in update mode does panning move the geofence, placing it at the visible
                // region's centre.
                if (ViewModel.IsUpdatingLocation && Map1.VisibleRegion != null)
                {
                    ViewModel.SelectedGeofence.Position = Map1.VisibleRegion.Center;
                }
            }
        }

        private void GotoMyLocation_Clicked(object sender, EventArgs e)
        {
            Map1.ToggleLocation();
        }

        private void ToggleMapTypeButton_Clicked(object sender, EventArgs e)
        {
            // ToggleMapType's return value becomes the button's label.
            MapTypeButton.Text = Map1.ToggleMapType();
        }

    }
}
