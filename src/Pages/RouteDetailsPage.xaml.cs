/*
 * Shows a ride's recorded route on a map. SetRide stores the ride in the view model, then on the
 * main thread clears the map, fetches the route and draws it; the view model's RideTypeUpdated
 * event redraws it in the new colour. Drawing fits the map to all positions, adds a start pin,
 * grows a polyline one point at a time, then adds a finish pin. OnAppearing fits the panel and
 * buttons around the safe area.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class RouteDetailsPage : BasePage
    {
        readonly RouteDetailsViewModel vm;
        public RouteDetailsPage()
        {
            InitializeComponent();
            // The view model comes from the BindingContext that InitializeComponent sets, so this
            // cast must follow that call.
            vm = (RouteDetailsViewModel)BindingContext;
            vm.RideTypeUpdated += async (s, rideType) =>
            {
                // No alert flag is passed, so a missing or empty route fails inside AddLinesToMap
                // and is only logged.
                await AddLinesToMap();
            };
        }

        public void SetRide(Ride ride)
        {
            vm.SelectedRide = ride;
            // Runs on the main thread, which the map's pins and elements need. SetRide returns at
            // the first wait, before the route is drawn.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                await LoadRoute();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));
            CloseButton.Margin = SetSafeAreaTop(new Thickness(0));

            if (App.HasUnsafeArea == true)
            {
                // Bottom padding is inset plus button height plus 10: with an inset of 34 and a
                // height of 50 it is 94, so the last content clears the button.
                RouteDetails.Padding = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom + BottomCloseButton.HeightRequest + 10);
                BottomCloseButton.Margin = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom);
            }
            else RouteDetails.Padding = new Thickness(0, 0, 0, BottomCloseButton.HeightRequest + 10);
        }

        private async Task LoadRoute()
        {
            // Clears the old route before the fetch so it is not shown while the new one loads.
            Map.MapElements?.Clear();
            Map.Pins?.Clear();

            await vm.GetRoute();
            await AddLinesToMap(true);
        }

        private async Task AddLinesToMap(bool showNoRoutesMessage = false)
        {
            try
            {
                // The alert is shown only on a load from SetRide, not on a redraw.
                if (showNoRoutesMessage && (vm.SelectedRide == null || vm.SelectedRide.UnitPositions == null || !vm.SelectedRide.UnitPositions.Any()))
                {
                    await Device.InvokeOnMainThreadAsync(() => App.DisplayAlert("RouteDetailsPage", AppResources.NoRouteFoundTitle, AppResources.NoRouteFoundDescription, AppResources.Ok));
                    return;
                }

                var unitPositions = vm.SelectedRide.UnitPositions;
                var rideType = vm.SelectedRide.RideType;

                // Cleared again so a redraw from the event does not stack a second line and extra
                // pins.
                Map.MapElements.Clear();
                Map.Pins.Clear();

                Map.UpdateMapLocation(unitPositions.Select(b => b.Position));

                // Each step waits 100 ms, so a 50-point route takes about five seconds before the
                // finish pin appears.
                await Task.Delay(100);
                AddPin(unitPositions.First(), "Start", vm.SelectedRide.StartAddress, "green_circle");

                var polyline = new Xamarin.Forms.Maps.Polyline()
                {
                    StrokeColor = rideType == RideType.Unassigned ? Color.Gray : vm.SelectedRide.RideTypeColor,
                    StrokeWidth = Device.RuntimePlatform == "iOS" ? 4 : 8
                };

                Map.MapElements.Add(polyline);

                foreach (var unitPosition in unitPositions)
                {
                    // Each add is queued to the main thread without waiting; foreach gives every
                    // lambda its own unitPosition.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        polyline.Geopath.Add(unitPosition.Position);

                    });
                    await Task.Delay(100);
                }

                await Task.Delay(100);
                AddPin(unitPositions.Last(), "Finish", vm.SelectedRide.StopAddress, "red_circle");
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, since callers do not observe the returned task.
                App.Logger.LogException("RouteDetailsPage.AddLinesToMap", ex);
            }
        }


        private void AddPin(UnitPosition unitPosition, string name, string label, string image)
        {
            // The pin's Address holds the image name passed in, not a street address.
            var pin = new CustomPin
            {
                Id = unitPosition.Id,
                Type = PinType.Place,
                Position = unitPosition.Position,
                Name = name,
                Label = label,
                Address = image
            };

            Map.AddPin(pin);
        }
    }
}
