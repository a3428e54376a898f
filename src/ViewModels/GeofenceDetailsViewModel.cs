/*
 * Drives a geofence detail screen: it holds one Geofence, exposes its name, radius and
 * in/out/outside-hours toggles to bindings, and keeps the geofence's event notifications, one per
 * selected unit, in step with those toggles. EditGeofence or InitNewGeofence must run first,
 * because they call InitEventNotifications, which copies the current notifications and reads the
 * first one's event code into the toggles. Only after that does UpdateEventCodes rewrite codes.
 * Unit selection arrives through the base class's UnitsAddedOrRemoved event and is applied by
 * UpdateEventNotifications, matched by unit code. SaveGeofence deletes notifications that were in
 * the copied set but are gone now, then saves the geofence through App.DataService and adopts the
 * returned copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = Xamarin.Essentials.Location;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    /// <summary>
    /// Toggle setters feed UpdateEventCodes, so the stored notifications always carry the code of
    /// the current checkboxes once they are initialised.
    /// </summary>
    public class GeofenceDetailsViewModel : BaseUnitViewModel
    {
        private bool _isSelectingUnits;
        private bool _isEditing;
        private bool _canEditDetails;
        private Geofence selectedGeofence;
        private string _searchText;
        private Unit _selectedGeofenceUnit;
        private bool _isUpdatingLocation;
        private bool _isGeofenceIn;
        private bool _isGeofenceOut;
        private bool _enabledOutsideWorkHours;
        /// <summary>
        /// False while InitEventNotifications sets the toggles, so their setters' UpdateEventCodes
        /// calls do nothing until the toggles match the loaded code.
        /// </summary>
        private bool isEventNotificationsInitialized;
        /// <summary>
        /// Notifications as they stood when editing began or after the last save; used to reuse
        /// existing records, to look up NotificationType and to find deletions.
        /// </summary>
        private List<EventNotification> originalEventnotifications;
        /// <summary>
        /// JSON snapshot of SelectedGeofence taken by EditGeofence; null when there is nothing to
        /// restore.
        /// </summary>
        private string uneditedGeofence;

        #region Commands
        
        public Command ToggleUpdateLocationCommand
        {
            get
            {
                // Each getter returns a new Command, so raising a change for a command property
                // makes bindings fetch a fresh instance.
                return new Command(() =>
                {
                    IsUpdatingLocation = !IsUpdatingLocation;
                });
            }
        }
        
        public Command ToggleSelectUnitsCommand
        {
            get
            {
                return new Command(() =>
                {
                    ToggleSelectUnits();
                });
            }
        }
        
        public Command SaveCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await SaveGeofence();
                });
            }
        }
        public Command EditCommand
        {
            get
            {
                return new Command(() =>
                {
                    EditGeofence();
                });
            }
        }

        public Command CancelEditCommand
        {
            get
            {
                return new Command(() =>
                {
                    CancelEditGeofence();
                });
            }
        }
        #endregion

        /// <summary>
        /// Triggered when the geofence for this view model changed
        /// </summary>
        public event EventHandler GeofenceChanged;

        /// <summary>
        /// Triggered when the geofence has been saved
        /// </summary>
        public event EventHandler GeofenceSaved;

        /// <summary>
        /// Triggered when updating the location by user tap is toggled
        /// </summary>
        public event EventHandler<bool> IsUpdatingLocationChanged;
        
        /// <summary>
        ///  Values to display radius in the picker
        /// </summary>
        private List<Radius> Radii = new List<Radius>()
        {
            new Radius(){DisplayValue = "100m", RadiusValue = 100},
            new Radius(){DisplayValue = "250m", RadiusValue = 250},
            new Radius(){DisplayValue = "500m", RadiusValue = 500},
            new Radius(){DisplayValue = "1km", RadiusValue = 1000},
            new Radius(){DisplayValue = "2km", RadiusValue = 2000},
            new Radius(){DisplayValue = "5km", RadiusValue = 5000},
            new Radius(){DisplayValue = "10km", RadiusValue = 10000},
            new Radius(){DisplayValue = "25km", RadiusValue = 25000},
            new Radius(){DisplayValue = "50km", RadiusValue = 50000}
        };
        
        /// <summary>
        /// Constructor
        /// </summary>
        public GeofenceDetailsViewModel()
        {
            // Allow unit selection in this VM
            CanSelectUnit = true;
            
            // Ensure na action for when units are selected
            UnitsAddedOrRemoved += Vm_UnitAddedOrRemoved;
        }

        #region Propoerties

        /// <summary>
        /// Whether the view model's geofence can be saved or not
        /// </summary>
        public bool CanSave => !string.IsNullOrWhiteSpace(GeofenceName) && IsGeofenceInOutValid && HasEventNotifications && !IsBusy;

        /// <summary>
        /// Indicates whether atleast one of the Geofence Out or In is toggled
        /// </summary>
        public bool IsGeofenceInOutValid => IsGeofenceOut || IsGeofenceIn;

        /// <summary>
        /// Indicates whether units are being selected for the current view models geofence
        /// </summary>
        public bool IsSelectingUnits
        {
            // Raises ToggleSelectUnitsCommand as well, so the bound button re-reads its command
            // after the mode flips.
            get => _isSelectingUnits;
            set
            {
                if (_isSelectingUnits == value)
                    return;
                _isSelectingUnits = value;
                RaisePropertyChanged(nameof(ToggleSelectUnitsCommand));
                RaisePropertyChanged(nameof(IsSelectingUnits));
            }
        }

        /// <summary>
        /// Indicates whether the current view models geofence has been selected for editing
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (_isEditing == value)
                    return;
                _isEditing = value;
                RaisePropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Whether or not the geofence can be edited so that further actions can be made enabled
        /// </summary>
        public bool CanEditDetails
        {
            // Locked whenever location picking or unit selection is active, and also during a
            // save.
            get => _canEditDetails;
            set
            {
                if (_canEditDetails == value)
                    return;
                _canEditDetails = value;
                RaisePropertyChanged(nameof(CanEditDetails));
            }
        }

        /// <summary>
        /// Validation Color for Geofence Name
        /// </summary>
        public Color GeofenceNameValidationColor => string.IsNullOrWhiteSpace(GeofenceName) ? Styles.Red : Styles.BorderColor;

        /// <summary>
        /// Validation Color for Units
        /// </summary>
        public Color UnitsValidationColor => HasEventNotifications ? Styles.RoundButtonTextColor : Styles.Red;

        /// <summary>
        /// Indicates whether atleast one of the Geofence Out and In is toggled
        /// </summary>
        public Color GeofenceInOutValidationColor => IsGeofenceInOutValid == false ? Styles.Red : Styles.SubTextColor;
        
        /// <summary>
        /// Indication of whether the Geofence has anny Event Notifications
        /// </summary>
        public bool HasEventNotifications => SelectedGeofence?.EventNotifications?.Any() == true;
        
        /// <summary>
        /// The <see cref="Geofence"/> for this view model
        /// </summary>
        public Geofence SelectedGeofence
        {
            get => selectedGeofence;
            set
            {
                // Equals uses the Geofence type's equality, which is reference equality unless
                // that type overrides it. Setting the same object again raises nothing.
                if (Equals(selectedGeofence, value))
                    return;
                selectedGeofence = value;
                // Every value derived from the geofence is raised here, because name, radius and
                // validation state all read through SelectedGeofence.
                RaisePropertyChanged(nameof(ToggleSelectUnitsCommand));
                RaisePropertyChanged(nameof(EditCommand));
                RaisePropertyChanged(nameof(CancelEditCommand));
                RaisePropertyChanged(nameof(HasEventNotifications));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(UnitsValidationColor));
                RaisePropertyChanged(nameof(GeofenceName));
                RaisePropertyChanged(nameof(GeofenceNameValidationColor));
                RaisePropertyChanged(nameof(RadiusIndex));
                RaisePropertyChanged(nameof(SelectedRadius));
                RaisePropertyChanged(nameof(SelectedGeofence));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison, so a change of letter case counts as new text and triggers a
                // new search.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                RaisePropertyChanged(nameof(SearchText));
                // Runs the base class search on every change of text, including a change to null.
                SearchGroupedUnits(_searchText);
            }
        }

        private void CancelEditGeofence()
        {
            // Cancelling re-applies the current checkbox state to the notifications, then puts
            // back the name, radius, place and units the geofence had before editing.
            UpdateEventCodes();
            if (uneditedGeofence != null)
                JsonConvert.PopulateObject(uneditedGeofence, SelectedGeofence);
            IsEditing = false;
            CanEditDetails = false;
            RaisePropertyChanged(nameof(GeofenceName));
            RaisePropertyChanged(nameof(RadiusIndex));
            RaisePropertyChanged(nameof(SelectedRadius));
            RaisePropertyChanged(nameof(HasEventNotifications));
            // The sender is null, so handlers should not rely on it; they redraw from the restored
            // radius and place.
            GeofenceChanged?.Invoke(null, EventArgs.Empty);
        }

        private void EditGeofence()
        {
            IsEditing = true;
            CanEditDetails = true;
            // The geofence as it was, for CancelEditGeofence to put back.
            uneditedGeofence = JsonConvert.SerializeObject(SelectedGeofence);
            InitEventNotifications();
        }

        private void SetSelectedUnits()
        {
            // Without any units there is nothing to mark, so the current flags are left as they
            // are.
            if (App.Units == null || App.Units.Any() == false)
                return;
            
            // deselect/close all units
            foreach (var unit in App.Units.Where(b => b.IsSelected))
                unit.IsSelected = false;

            if (selectedGeofence?.EventNotifications?.Any() != true)
                return;
            
            // Set and open the selected geofence units
            foreach (var eventNotification in selectedGeofence.EventNotifications)
            {
                // Units are matched by UnitCode. A notification whose unit is not in App.Units is
                // skipped, and a unit with several notifications is simply marked again.
                var unit = App.Units.FirstOrDefault(b => b.UnitCode == eventNotification.UnitCode);
                if (unit != null)
                    unit.IsSelected = true;
            }
        }

        /// <summary>
        /// The <see cref="Unit"/> selected for this geofence
        /// Used in the unit detail view to select a unit for this geofence
        /// </summary>
        public Unit SelectedGeofenceUnit
        {
            get => _selectedGeofenceUnit;
            set
            {
                if (Equals(_selectedGeofenceUnit, value))
                    return;
                _selectedGeofenceUnit = value;
                RaisePropertyChanged(nameof(SelectedGeofenceUnit));
                // The bound list selection is used only as a tap signal; UnitTapped receives the
                // unit, and the field is then cleared.
                UnitTapped(_selectedGeofenceUnit);
                
                // Clear to avoid selection in the unit view
                _selectedGeofenceUnit = null; 
                // Raising again with null clears the highlighted row. Because the field is reset,
                // tapping the same unit twice still reaches UnitTapped.
                RaisePropertyChanged(nameof(SelectedGeofenceUnit));
            }
        }

        /// <summary>
        /// The name of the geofence
        /// </summary>
        public string GeofenceName
        {
            get => SelectedGeofence?.Name;
            set
            {
                // Compared against the geofence's current name. With no geofence, the value is
                // discarded, but the change notifications still fire.
                if (string.Equals(GeofenceName, value, StringComparison.Ordinal))
                    return;
                if (SelectedGeofence != null)
                    SelectedGeofence.Name = value;
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(GeofenceNameValidationColor));
                RaisePropertyChanged(nameof(GeofenceName));
            }
        }

        /// <summary>
        /// Indication of whether the view model's geofence is geing updated by user tap
        /// </summary>
        public bool IsUpdatingLocation
        {
            get => _isUpdatingLocation;
            set
            {
                if (_isUpdatingLocation == value)
                    return;
                // While the user picks a location by tapping, details are locked (CanEditDetails
                // false); turning picking off unlocks them.
                _isUpdatingLocation = value;
                RaisePropertyChanged(nameof(ToggleUpdateLocationCommand));
                RaisePropertyChanged(nameof(IsUpdatingLocation));
                CanEditDetails = !_isUpdatingLocation;
                // Listeners get the new flag value as the event argument; the sender is null.
                IsUpdatingLocationChanged?.Invoke(null, value);
            }
        }
        
        /// <summary>
        /// Indication of whether Geofence In is set
        /// </summary>
        public bool IsGeofenceIn
        {
            get => _isGeofenceIn;
            set
            {
                if (_isGeofenceIn == value)
                    return;
                _isGeofenceIn = value;
                RaisePropertyChanged(nameof(CancelEditCommand));
                RaisePropertyChanged(nameof(IsGeofenceInOutValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(GeofenceInOutValidationColor));
                RaisePropertyChanged(nameof(IsGeofenceIn));
                // Rewrites every notification's event code at once, e.g. ticking In while Out is
                // set turns "GU" into "GO".
                UpdateEventCodes();
            }
        }

        /// <summary>
        /// Indication of whether Geofence Out is set
        /// </summary>
        public bool IsGeofenceOut
        {
            get => _isGeofenceOut;
            set
            {
                if (_isGeofenceOut == value)
                    return;
                _isGeofenceOut = value;
                RaisePropertyChanged(nameof(CancelEditCommand));
                RaisePropertyChanged(nameof(IsGeofenceInOutValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(GeofenceInOutValidationColor));
                RaisePropertyChanged(nameof(IsGeofenceOut));
                UpdateEventCodes();
            }
        }

        public bool EnabledOutsideWorkHours
        {
            get => _enabledOutsideWorkHours;
            set
            {
                if (_enabledOutsideWorkHours == value)
                    return;
                _enabledOutsideWorkHours = value;
                RaisePropertyChanged(nameof(CancelEditCommand));
                RaisePropertyChanged(nameof(EnabledOutsideWorkHours));
                // Adds or drops the "BW" suffix on all notifications through UpdateEventCodes.
                UpdateEventCodes();
            }
        }

        /// <summary>
        /// Index of the currently selected radius in the picker
        /// </summary>
        public int RadiusIndex
        {
            get
            {
                if (SelectedGeofence != null)
                    return Radii.FindIndex(b => b.RadiusValue == SelectedGeofence.Radius);
                return 0;
            }
            set
            {
                // Comparing with the getter means that, with no geofence, setting 0 does nothing,
                // since the getter already returns 0.
                if (RadiusIndex == value)
                    return;
                
                if (SelectedGeofence != null)
                {
                    // The value must be a valid index (0 to RadiiCount); a value outside that
                    // range makes the list indexer throw.
                    var radius = Radii[value];
                    SelectedGeofence.Radius = radius.RadiusValue;
                    // Raised before the property notifications, so map listeners can redraw the
                    // circle with the new radius, e.g. index 3 gives 1000.
                    GeofenceChanged?.Invoke(null, EventArgs.Empty);
                    RaisePropertyChanged(nameof(SelectedRadius));
                }
                RaisePropertyChanged(nameof(RadiusIndex));
            }
        }

        /// <summary>
        /// The Currently selected radius
        /// </summary>
        public Radius SelectedRadius
        {
            get
            {
                if (SelectedGeofence == null || RadiusIndex == -1)
                    return Radii[0];
                return Radii[RadiusIndex];
            }
        }
        
        /// <summary>
        /// The amount of Radii listed in the radius picker
        /// </summary>
        public int RadiiCount => Radii.Count() -1;
        #endregion
        
        /// <summary>
        /// Applies the event code belonging to the current state of checkboxes to the event notifications
        /// </summary>
        private void UpdateEventCodes()
        {
            // Does nothing before InitEventNotifications has finished or when the geofence has no
            // notifications, so new notifications added later take their code from GetEventCode
            // instead.
            if (isEventNotificationsInitialized == false || SelectedGeofence?.EventNotifications?.Any() != true)
                return;
            
            var eventCode = GetEventCode();
            foreach (var eventNotification in SelectedGeofence.EventNotifications)
            {
                // Looked up by Id. New notifications have Id 0, so they match an original only if
                // one also has Id 0; otherwise they default to type 1.
                var notificationType = originalEventnotifications.Where(x => x.Id == eventNotification.Id)
                    .FirstOrDefault()?.NotificationType;
                eventNotification.EventCode = eventCode;
                // Enabling follows the geofence's IsActive flag on every pass, overwriting any
                // per-notification value.
                eventNotification.IsEnabled = selectedGeofence.IsActive;
                eventNotification.NotificationType = notificationType == null ? 1 : notificationType.Value;
            }
        }

        /// <summary>
        /// Creates the event code based on the current state of the UI
        /// </summary>
        private string GetEventCode()
        {
            // Checks are ordered so both toggles end as "GO". In only gives "GI", Out only gives
            // "GU", both plus outside hours give "GOBW", and neither gives "" or "BW" alone.
            var eventCode = string.Empty;
            if (IsGeofenceIn)
                eventCode = "GI";
            if (IsGeofenceOut)
                eventCode = "GU";
            if (IsGeofenceIn && IsGeofenceOut)
                eventCode = "GO";
            if (EnabledOutsideWorkHours)
                eventCode += "BW";
            return eventCode;
        }

        /// <summary>
        /// Initialize event notifications info and check if there's a matching entry in
        /// current set to use existing event notification record. Otherwise create the new one.
        /// </summary>
        private void InitEventNotifications()
        {
            // Cleared first so that the three toggle assignments below do not rewrite codes from a
            // half-set state.
            isEventNotificationsInitialized = false;

            if (this.selectedGeofence?.EventNotifications == null)
            {
                originalEventnotifications = new List<EventNotification>();
            }
            else
            {
                // A new list that holds the same notification objects, so later changes to the
                // geofence's array do not change this set.
                originalEventnotifications = new List<EventNotification>(this.selectedGeofence.EventNotifications);
            }
            var eventNotification = this.selectedGeofence?.EventNotifications?.FirstOrDefault();
            if (eventNotification == null)
            {
                EnabledOutsideWorkHours = false;
                IsGeofenceIn = false;
                IsGeofenceOut = false;
            }
            else
            {
                // Only the first notification is read, because UpdateEventCodes gives every
                // notification the same code. "GOBW" sets all three toggles; "GI" sets only In.
                EnabledOutsideWorkHours = eventNotification.EventCode.Contains("BW");
                IsGeofenceIn = eventNotification.EventCode.Contains("GI") || eventNotification.EventCode.Contains("GO");
                IsGeofenceOut = eventNotification.EventCode.Contains("GU") || eventNotification.EventCode.Contains("GO");
            }

            // From here on, each toggle change rewrites the notifications' codes.
            isEventNotificationsInitialized = true;
        }

        private void ToggleSelectUnits()
        {
            // Entering selection locks the details; leaving it unlocks them. The unit flags are
            // then rebuilt from the geofence before the grouped list is reloaded.
            IsSelectingUnits = !IsSelectingUnits;
            CanEditDetails = !IsSelectingUnits;
            SetSelectedUnits();
            LoadGroupedUnits();
        }

        public async Task InitNewGeofence()
        {
            // Active by default with a 250 radius, which is the second picker entry. The
            // coordinates are replaced by the device location when ControlHelper returns one.
            SelectedGeofence = new Geofence()
            {
                Lat = 52,
                Lon = 5,
                IsActive = true,
                Radius = 250
            };

            var location = await ControlHelper.GetUserlocation();
            if (location != null)
            {
                SelectedGeofence.Lat = location.Latitude;
                SelectedGeofence.Lon = location.Longitude;
            }

            // IsUpdatingLocation also sets CanEditDetails to false and raises
            // IsUpdatingLocationChanged, so a new geofence opens with the user picking its place.
            IsEditing = true;
            CanEditDetails = false;
            IsUpdatingLocation = true;
            
            // The new geofence has no notifications, so all toggles start off and CanSave stays
            // false until a toggle and a unit are chosen.
            InitEventNotifications();
        }

        /// <summary>
        /// Clear the geofence details 
        /// </summary>
        public void Clear()
        {
            IsEditing = false;
            IsUpdatingLocation = false;
            IsSelectingUnits = false;
            // The IsUpdatingLocation setter unlocks the details; outside editing they stay locked.
            CanEditDetails = false;
            // Dropping the snapshot keeps a later cancel from restoring a geofence from an earlier
            // session.
            uneditedGeofence = null;
        }

        private void Vm_UnitAddedOrRemoved(object sender, IEnumerable<Unit> units)
        {
            // The sender is ignored; only the units whose selection changed are applied.
            UpdateEventNotifications(units);
        }

        private void UpdateEventNotifications(IEnumerable<Unit> units)
        {
            // Works on a copy and assigns a new array at the end, so bindings see a new
            // EventNotifications value.
            var eventNotifications = new List<EventNotification>();
            if (SelectedGeofence.EventNotifications != null)
            {
                eventNotifications = SelectedGeofence.EventNotifications.ToList();
            }
            
            foreach (var unit in units)
            {
                if (unit.IsSelected)
                {
                    // A reselected unit gets back its original record (same Id), so
                    // DeletedEventNotifications will not count it as deleted. Otherwise a new
                    // record with Id 0 is built with the current code.
                    var eventNotification =
                        originalEventnotifications.FirstOrDefault(b => b.UnitCode == unit.UnitCode) ??
                        new EventNotification()
                        {
                            Id = 0,
                            GeofenceId = selectedGeofence.Id,
                            EventCode = GetEventCode(),
                            UnitCode = unit.UnitCode,
                            IsEnabled = SelectedGeofence.IsActive,
                            AppLabel = App.Label,
                        };
                    // SelectedGeofence must be set before this runs, since the loop and the final
                    // assignment dereference it.
                    eventNotifications.Add(eventNotification);
                }
                else
                {
                    // A geofence without notifications yet has none to remove.
                    var eventNotification = SelectedGeofence.EventNotifications?.FirstOrDefault(b => b.UnitCode == unit.UnitCode);
                    if (eventNotification != null)
                        eventNotifications.Remove(eventNotification);
                }
            } 
            
            // Raises HasEventNotifications, CanSave and the units colour, since all three depend
            // on whether the array is empty.
            SelectedGeofence.EventNotifications = eventNotifications.ToArray();
            RaisePropertyChanged(nameof(HasEventNotifications));
            RaisePropertyChanged(nameof(CanSave));
            RaisePropertyChanged(nameof(UnitsValidationColor));
        }

        private async Task SaveGeofence()
        {
            try
            {
                // Details stay locked after the save, whether it succeeds or fails.
                CanEditDetails = false;
                StartProgress();
                // CanSave reads IsBusy, so it is raised once progress starts and again in finally.
                RaisePropertyChanged(nameof(CanSave));
                var eventNotificationsforDeletion = DeletedEventNotifications();
                // Deletions run before the save; if they fail, the method stops and the geofence
                // is not sent.
                if (eventNotificationsforDeletion.Any())
                {
                    var eventNotiDeleted = await App.DataService.DeleteEventNotifications(
                        eventNotificationsforDeletion.Select(b => b.Id).ToArray());
                    if (!eventNotiDeleted)
                    {
                        // Each failure point has its own alert title suffix (1, 2, 3), so the
                        // three cases can be told apart.
                        await App.DisplayAlert(nameof(GeofenceDetailsViewModel) + "1", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
                        return;
                    }
                }

                // Makes every notification carry the current code, IsActive flag and
                // NotificationType before they are sent.
                UpdateEventCodes();
                var geofence = await App.DataService.SaveGeofence(SelectedGeofence);
                if (geofence == null)
                {
                    await App.DisplayAlert(nameof(GeofenceDetailsViewModel) + "2", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
                    return;
                }

                // The returned notifications become the new baseline, so the next save only
                // deletes records removed after this point.
                originalEventnotifications = new List<EventNotification>(geofence.EventNotifications);
                // Replaces the edited object with the server's copy; the setter raises all
                // dependent properties.
                SelectedGeofence = geofence;
                GeofenceSaved?.Invoke(null, EventArgs.Empty);
                IsEditing = false;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, $"GeofenceDetailsViewModel/{nameof(SaveGeofence)}", ex.ToString(), ex);
                await App.DisplayAlert(nameof(GeofenceDetailsViewModel) + "3", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
            }
            finally
            {
                // Runs on success, on early return and after an exception, so progress always
                // ends.
                await FinishProgress();
                RaisePropertyChanged(nameof(CanSave));
            }
        }

        private IEnumerable<EventNotification> DeletedEventNotifications()
        {
            Console.WriteLine("Present in List1 But not in List2");

            // Except uses EventNotification equality, which is reference equality unless that type
            // overrides it. For example, originals A and B with current A and a new C yield B.
            // SelectedGeofence.EventNotifications must not be null here.
            return originalEventnotifications.Except(SelectedGeofence.EventNotifications).ToList();
        }
    }

    /// <summary>
    /// One picker entry: the text shown, and the value stored in Geofence.Radius, in metres as the
    /// labels show (e.g. "1km" maps to 1000).
    /// </summary>
    public class Radius
    {
        public string DisplayValue { get; set; }
        public int RadiusValue { get; set; }
    }
}
