/*
 * Models one recorded trip of a unit: start and stop times, addresses, GPS strings, distance and a
 * ride type. Read-only display values, such as the duration, date text, distance text and the
 * type's label, icon and color, are computed on each read from the stored values. They are marked
 * JsonIgnore, so Json.NET neither writes nor expects them. Because those derived values have no
 * setters, each stored property's setter also raises notices for the derived names that read it,
 * after the early return for an unchanged value.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Services;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Ride : BaseModel
    {
        #region -- Public Properties --

        public int UnitId
        {
            get => _unitId;
            set
            {
                if (_unitId == value)
                    return;
                _unitId = value;
                RaisePropertyChanged(nameof(UnitId));
            }
        }

        /// <summary>
        /// Start feeds FormattedDate and Duration, so both are announced again before Start itself.
        /// </summary>
        public DateTimeOffset Start
        {
            get => _start;
            set
            {
                // Equality is by UTC instant, so the same moment given with another offset is
                // ignored.
                if (DateTimeOffset.Equals(_start, value))
                    return;
                _start = value;
                RaisePropertyChanged(nameof(FormattedDate));
                RaisePropertyChanged(nameof(Duration));
                RaisePropertyChanged(nameof(Start));
            }
        }

        /// <summary>
        /// Stop only feeds Duration among the derived values.
        /// </summary>
        public DateTimeOffset Stop
        {
            get => _stop;
            set
            {
                if (DateTimeOffset.Equals(_stop, value))
                    return;
                _stop = value;
                RaisePropertyChanged(nameof(Duration));
                RaisePropertyChanged(nameof(Stop));
            }
        }

        public string StartAddress
        {
            get => _startAddress;
            set
            {
                if (string.Equals(_startAddress, value))
                    return;
                _startAddress = value;
                RaisePropertyChanged(nameof(StartAddressText));
                RaisePropertyChanged(nameof(StartAddress));
            }
        }

        /// <summary>
        /// Backed by _endAddress; a change also refreshes StopAddressText.
        /// </summary>
        public string StopAddress
        {
            get => _endAddress;
            set
            {
                if (string.Equals(_endAddress, value))
                    return;
                _endAddress = value;
                RaisePropertyChanged(nameof(StopAddressText));
                RaisePropertyChanged(nameof(StopAddress));
            }
        }

        public string StartGps
        {
            get => _startGps;
            set
            {
                if (string.Equals(_startGps, value))
                    return;
                _startGps = value;
                RaisePropertyChanged(nameof(StartGps));
            }
        }

        public string StopGps
        {
            get => _stopGps;
            set
            {
                if (string.Equals(_stopGps, value))
                    return;
                _stopGps = value;
                RaisePropertyChanged(nameof(StopGps));
            }
        }

        /// <summary>
        /// RideType drives the address masking, the three IsNot flags and the label, icon and
        /// color, so every one of them is announced here.
        /// </summary>
        public RideType RideType
        {
            get => _rideType;
            set
            {
                if (_rideType == value)
                    return;
                _rideType = value;
                RaisePropertyChanged(nameof(StartAddressText));
                RaisePropertyChanged(nameof(StopAddressText));
                RaisePropertyChanged(nameof(IsNotPrivate));
                RaisePropertyChanged(nameof(IsNotBusiness));
                RaisePropertyChanged(nameof(IsNotCommute));
                RaisePropertyChanged(nameof(RideTypeText));
                RaisePropertyChanged(nameof(RideTypeIcon));
                RaisePropertyChanged(nameof(RideTypeColor));
                RaisePropertyChanged(nameof(RideType));
            }
        }
        public double Distance
        {
            get => _distance;
            set
            {
                // Plain double comparison; NaN never equals itself, so assigning NaN always passes
                // this check and raises notices.
                if (_distance == value)
                    return;
                _distance = value;
                RaisePropertyChanged(nameof(DistanceKm));
                RaisePropertyChanged(nameof(Distance));
            }
        }

        /// <summary>
        /// Private rides show "-" instead of the start address; the real address stays in
        /// StartAddress and is still serialized.
        /// </summary>
        [JsonIgnore]
        public string StartAddressText => RideType != RideType.Private ? StartAddress : "-";

        [JsonIgnore]
        public string StopAddressText => RideType != RideType.Private ? StopAddress : "-";

        /// <summary>
        /// Each of these three flags is true for every type except the one it names, including any
        /// value outside the three known types.
        /// </summary>
        [JsonIgnore]
        public bool IsNotPrivate => RideType != RideType.Private;

        [JsonIgnore]
        public bool IsNotBusiness => RideType != RideType.Business;

        [JsonIgnore]
        public bool IsNotCommute => RideType != RideType.Commute;

        /// <summary>
        /// Day-month-four-digit-year with dashes, taken from the clock date in Start's own offset.
        /// </summary>
        [JsonIgnore]
        public string FormattedDate => Start.ToString("dd-MM-yyyy");

        /// <summary>
        /// Track points are excluded from JSON and compared by reference, so reassigning the same
        /// sequence instance raises nothing.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<UnitPosition> UnitPositions
        {
            get => _unitPositions;
            set
            {
                if (Equals(UnitPositions, value))
                    return;
                _unitPositions = value;
                RaisePropertyChanged(nameof(UnitPositions));
            }
        }

        /// <summary>
        /// Subtracts the two instants and formats hours and minutes with an escaped colon. Example:
        /// Start 08:15 and Stop 09:40 in the same offset give "01:25".
        /// </summary>
        [JsonIgnore]
        public string Duration => (Stop - Start).ToString(@"hh\:mm");

        /// <summary>
        /// Interpolation uses the current culture and no rounding, so 12.5 becomes "12.5km" or
        /// "12,5km" depending on culture, with no space before the unit.
        /// </summary>
        [JsonIgnore]
        public string DistanceKm => $"{Distance}km";

        [JsonIgnore]
        public string RideTypeText
        {
            get
            {
                // Labels come from localized AppResources; a type outside the three known values
                // yields an empty string.
                return RideType switch
                {
                    RideType.Private => AppResources.PrivateTrip,
                    RideType.Business => AppResources.BusinessTrip,
                    RideType.Commute => AppResources.CommutingTrip,
                    _ => string.Empty,
                };
            }
        }

        [JsonIgnore]
        public string RideTypeIcon
        {
            get
            {
                // Each known type maps to a one-character icon string; any other type maps to an
                // empty string.
                return RideType switch
                {
                    RideType.Private => "\uF007",
                    RideType.Business => "\uF508",
                    RideType.Commute => "\uF0B1",
                    _ => string.Empty,
                };
            }
        }

        [JsonIgnore]
        public Color RideTypeColor
        {
            get
            {
                // Unknown types fall back to TripUnassignedColor, so a ride without a recognized
                // type still gets a color.
                return RideType switch
                {
                    RideType.Private => Styles.TripPrivateColor,
                    RideType.Business => Styles.TripBusinessColor,
                    RideType.Commute => Styles.TripCommutingColor,
                    _ => Styles.TripUnassignedColor,
                };
            }
        }

        /// <summary>
        /// Not serialized; it is set only on the in-app copy of a ride.
        /// </summary>
        [JsonIgnore]
        public Command ForceCloseCommand
        {
            get => _forceCloseCommand;
            set
            {
                if (Equals(_forceCloseCommand, value))
                    return;
                _forceCloseCommand = value;
                RaisePropertyChanged(nameof(ForceCloseCommand));
            }
        }


        #endregion
        #region -- Private fields --

        private int _unitId;
        private DateTimeOffset _start;
        private DateTimeOffset _stop;
        private string _startAddress;
        private string _endAddress;
        private string _startGps;
        private string _stopGps;
        private RideType _rideType;
        private double _distance;
        private IEnumerable<UnitPosition> _unitPositions;
        private Command _forceCloseCommand;

        #endregion
    }
}
