/*
 * Represents a tracked unit as shown on a map and in lists: position, address, state, type,
 * naming, usage limits, immobilizer settings and an optional enhanced-surveillance record. Stored
 * properties follow one pattern: compare, return early when unchanged, store, then call
 * RaisePropertyChanged for any derived property first and for the property itself last. Derived
 * values such as Position, StateColor, IsTag and IsCloseSurveillanceEnabled are recomputed on each
 * read. JsonIgnore marks the surveillance data and the list view state (grouping, expansion,
 * selection) that Json.NET leaves out.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Galdelin.Valroren.Pro.Core.Enums;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Unit : BaseModel
    {
        #region -- Public properties --
        /// <summary>
        /// Public parameterless constructor, which Json.NET picks when deserializing. All fields
        /// keep their initializers.
        /// </summary>
        public Unit()
        {
        }
        /// <summary>
        /// Assigns through the setters, so each assignment runs the change check. A value equal to
        /// the field default, such as a latitude of 0 or a null address, returns early without a
        /// notice. MaxYearlyUsage, UsageType and the immobilizer settings are not parameters and
        /// keep their field defaults.
        /// </summary>
        public Unit(int id, string unitName, string unitCode, string address, double lat, double lon, int direction, UnitState state, UnitType unitType)
        {
            this.Id = id;
            this.Lat = lat;
            this.Lon = lon;
            this.UnitName = unitName;
            this.UnitCode = unitCode;
            this.Address = address;
            this.Direction = direction;
            this.ActualState = state;
            this.UnitTypeId = unitType;
        }

        /// <summary>
        /// Lat and Lon both feed Position, so a change to either one announces Position again.
        /// </summary>
        public double Lat
        {
            get => _lat;
            set
            {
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

        public string Address
        {
            get => _address;
            set
            {
                if (string.Equals(_address, value))
                    return;
                _address = value;
                RaisePropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// ActualState selects StateColor, so a state change refreshes the color.
        /// </summary>
        public UnitState ActualState
        {
            get => _actualState;
            set
            {
                if (_actualState == value)
                    return;
                _actualState = value;
                RaisePropertyChanged(nameof(StateColor));
                RaisePropertyChanged(nameof(ActualState));
            }
        }

        public string UnitName
        {
            get => _unitName;
            set
            {
                if (string.Equals(_unitName, value))
                    return;
                _unitName = value;
                RaisePropertyChanged(nameof(UnitName));
            }
        }

        public string UnitCode
        {
            get => _unitCode;
            set {
                    if (string.Equals(_unitCode, value))
                    {
                        return;
                    }

                    _unitCode = value;
                    RaisePropertyChanged(nameof(UnitCode));
                }
        }
        
        /// <summary>
        /// Changing the type refreshes IsTag.
        /// </summary>
        public UnitType UnitTypeId
        {
            get => _unitType;
            set
            {
                if (_unitType == value)
                    return;
                _unitType = value;
                RaisePropertyChanged(nameof(IsTag));
                RaisePropertyChanged(nameof(UnitTypeId));
            }
        }

        public int Direction
        {
            get => _direction;
            set
            {
                if (_direction == value)
                    return;
                _direction = value;
                RaisePropertyChanged(nameof(Direction));
            }
        }

        public int MaxYearlyUsage
        {
            get => _maxYearlyUsage;
            set
            {
                if (_maxYearlyUsage == value)
                    return;
                _maxYearlyUsage = value;
                RaisePropertyChanged(nameof(MaxYearlyUsage));
            }
        }

        public UsageType UsageType
        {
            get => _usageType;
            set
            {
                if (_usageType == value)
                    return;
                _usageType = value;
                RaisePropertyChanged(nameof(UsageType));
            }
        }

        public string GroupLabel
        {
            get => _groupLabel;
            set
            {
                if (string.Equals(_groupLabel, value))
                    return;
                _groupLabel = value;
                RaisePropertyChanged(nameof(GroupLabel));
            }
        }

        public bool SoftwareImmobilizerEnabled
        {
            get => _softwareImmobilizerEnabled;
            set
            {
                if (_softwareImmobilizerEnabled == value)
                    return;
                _softwareImmobilizerEnabled = value;
                RaisePropertyChanged(nameof(SoftwareImmobilizerEnabled));
            }
        }

        public string BLEMacAddress
        {
            get => _bleMacAddress;
            set
            {
                if (string.Equals(_bleMacAddress, value))
                    return;
                _bleMacAddress = value;
                RaisePropertyChanged(nameof(BLEMacAddress));
            }
        }

        /// <summary>
        /// Nullable with three states; lifted == treats null and null as equal and null and false
        /// as different, so moving between null and false still raises a notice.
        /// </summary>
        public bool? ImmobilizerState
        {
            get => _immobilizerState;
            set
            {
                if (ImmobilizerState == value)
                    return;
                _immobilizerState = value;
                RaisePropertyChanged(nameof(ImmobilizerState));
            }
        }

        public bool RideRegistration
        {
            get => _rideRegistration;
            set
            {
                if (_rideRegistration == value)
                    return;
                _rideRegistration = value;
                RaisePropertyChanged(nameof(RideRegistration));
            }
        }

        [JsonIgnore]
        public EnhancedSurveillance EnhancedSurveillance
        {
            get => _enhancedSurveillance;
            set
            {
                // Compared through Equals, which is reference equality unless EnhancedSurveillance
                // overrides it.
                if (Equals(_enhancedSurveillance, value))
                    return;
                _enhancedSurveillance = value;
                RaisePropertyChanged(nameof(IsCloseSurveillanceEnabled));
                RaisePropertyChanged(nameof(EnhancedSurveillance));
            }
        }

        /// <summary>
        /// True when a surveillance record exists, has a non-empty UnitCode, and either has no
        /// EndedOn or ends after the current local time. A null EndedOn makes the lifted &gt;
        /// false, and the null check then decides. Example: EndedOn one hour ahead gives true; one
        /// hour ago gives false. The value is recomputed on each read, but its notice is raised
        /// only from the EnhancedSurveillance setter.
        /// </summary>
        [JsonIgnore]
        public bool IsCloseSurveillanceEnabled => EnhancedSurveillance != null && !string.IsNullOrEmpty(EnhancedSurveillance.UnitCode) && (EnhancedSurveillance.EndedOn > System.DateTime.Now || EnhancedSurveillance.EndedOn == null);

        /// <summary>
        /// View state for grouped lists; not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsGroup
        {
            get => _isGroup;
            set
            {
                if (_isGroup == value)
                    return;
                _isGroup = value;
                RaisePropertyChanged(nameof(IsGroup));
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Not serialized, and nothing in this class computes it, so callers keep it in step with
        /// child selection.
        /// </summary>
        [JsonIgnore]
        public bool HasSelectedItems
        {
            get => _hasSelectedItems;
            set
            {
                if (_hasSelectedItems == value)
                    return;
                _hasSelectedItems = value;
                RaisePropertyChanged(nameof(HasSelectedItems));
            }
        }

        /// <summary>
        /// True only for UnitType.Tag.
        /// </summary>
        [JsonIgnore]
        public bool IsTag => UnitTypeId == UnitType.Tag;

        /// <summary>
        /// Builds a new map Position from Lat and Lon on every read.
        /// </summary>
        [JsonIgnore]
        public Position Position => new Position(Lat, Lon);

        [JsonIgnore]
        public Color StateColor
        {
            get
            {
                // Green, Orange and Red map to matching style colors; any other state uses
                // BorderColor.
                return ActualState switch
                {
                    UnitState.Green => Styles.Green,
                    UnitState.Orange => Styles.Orange,
                    UnitState.Red => Styles.Red,
                    _ => Styles.BorderColor,
                };
            }
        }
        #endregion
        #region -- Private fields --

        private double _lat;
        private double _lon;
        private string _address;
        private string _unitName;
        private string _unitCode;
        private UnitState _actualState;
        private UnitType _unitType;
        private int _direction;
        /// <summary>
        /// Default yearly usage limit, kept until a value is assigned; no unit is stated here.
        /// </summary>
        private int _maxYearlyUsage = 500;
        private UsageType _usageType;
        private string _groupLabel;
        /// <summary>
        /// The software immobilizer starts enabled on every new instance.
        /// </summary>
        private bool _softwareImmobilizerEnabled = true;
        private string _bleMacAddress;
        /// <summary>
        /// Starts as null until a state is assigned.
        /// </summary>
        private bool? _immobilizerState;
        private bool _rideRegistration;
        private EnhancedSurveillance _enhancedSurveillance;
        private bool _isGroup;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _hasSelectedItems;
        #endregion
    }
}
