/*
 * Shows one ride and lets the user classify it as private, business or commuting. GetRoute loads
 * the ride's positions once and stores them on the ride. A type change is applied to the ride
 * first, then saved through the data service. On success RideTypeUpdated reports the new type, and
 * on failure the old type is restored, an alert is shown and a warning is logged.
 */
using Galdelin.Valroren.Pro.Core.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class RouteDetailsViewModel : BaseViewModel
    {
        Ride selectedRide;
        public event System.EventHandler<RideType> RideTypeUpdated;
        public Command SetPrivateTripCommand { get; }
        public Command SetBusinessTripCommand { get; }
        public Command SetCommutingTripCommand { get; }

        public RouteDetailsViewModel()
        {
            // The command parameter is ignored; each command always sets its own fixed type.
            SetPrivateTripCommand = new Command(async (route) => await SetRideType(RideType.Private));
            SetBusinessTripCommand = new Command(async (route) => await SetRideType(RideType.Business));
            SetCommutingTripCommand = new Command(async (route) => await SetRideType(RideType.Commute));
        }

        public Ride SelectedRide
        {
            get => selectedRide;
            set
            {
                if (Equals(selectedRide, value))
                    return;

                selectedRide = value;
                RaisePropertyChanged();
            }
        }

        public async Task GetRoute()
        {
            if (SelectedRide == null)
                return;

            // Positions already on the ride are reused, so they are fetched at most once per ride
            // object.
            if (SelectedRide.UnitPositions == null)
                SelectedRide.UnitPositions = await App.DataService.GetPositions(SelectedRide);
        }

        /// <summary>
        /// SelectedRide must be set before a command runs, since it is read here without a null
        /// check; choosing the current type does nothing.
        /// </summary>
        private async Task SetRideType(RideType rideType)
        {
            if (SelectedRide.RideType == rideType)
                return;

            var originalRideType = SelectedRide.RideType;

            // Set before saving, so the ride object sent to the service carries the new type.
            SelectedRide.RideType = rideType;

            StartProgress();
            if (await App.DataService.SetRideType(SelectedRide))
            {
                RideTypeUpdated?.Invoke(this, rideType);
            }
            else
            {
                // Reverts the change so the ride again shows what is stored.
                SelectedRide.RideType = originalRideType;
                await App.DisplayAlert(nameof(RouteDetailsViewModel),
                    Localization.AppResources.SaveFailed, Localization.AppResources.TryAgainLater, Localization.AppResources.Ok);

                App.Logger.Log(Enums.LogType.Warning, nameof(RouteDetailsViewModel) + "." + nameof(SetRideType),
                    $"Unable to save ride:. Ride id:{SelectedRide.Id}, rideType:{rideType}");
            }

            await FinishProgress();
        }
    }
}
