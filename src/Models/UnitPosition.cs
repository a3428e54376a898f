/*
 * One timestamped GPS fix for a unit, of the kind Ride.UnitPositions holds. Lat and Lon are stored
 * separately, and Position builds a map Position from them on each read. Both setters therefore
 * announce Position as well as themselves. Position is JsonIgnore, so only the id, raw coordinates
 * and timestamp are serialized.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class UnitPosition : BaseModel
    {
        #region -- Public properties --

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

        public double Lat
        {
            get => _lat;
            set
            {
                // Plain double comparison; an identical coordinate raises nothing.
                if (_lat == value)
                    return;
                _lat = value;
                RaisePropertyChanged(nameof(Position));
                RaisePropertyChanged(nameof(Lat));
            }
        }

        public double Lon
        {
            get => _lon;
            set
            {
                if (_lon == value)
                    return;
                _lon = value;
                RaisePropertyChanged(nameof(Position));
                RaisePropertyChanged(nameof(Lon));
            }
        }

        public DateTimeOffset TimeStamp
        {
            get => _timeStamp;
            set
            {
                // Compared by UTC instant, so the same moment given with a different offset keeps
                // the old value and raises nothing.
                if (DateTimeOffset.Equals(_timeStamp, value))
                    return;
                _timeStamp = value;
                RaisePropertyChanged(nameof(TimeStamp));
            }
        }

        [JsonIgnore]
        public Position Position => new Position(Lat, Lon);

        #endregion


        #region -- Private fields --

        private int _unitId;
        private double _lat;
        private double _lon;
        private DateTimeOffset _timeStamp;

        #endregion
    }
}
