/*
 * Backs a map home screen that shows one pin per selected unit, lets the user filter and search
 * units, and edits the close-surveillance period of the unit picked on the map or in the filter
 * list. When the unit list loads, the stored filter is restored and the pins are rebuilt; later
 * additions and removals add or drop single pins and update the stored filter. Picking a unit
 * loads its details and its enhanced-surveillance record, and that record seeds the editing
 * fields. Those fields are compared with the record to decide whether saving is allowed, and a
 * save writes them back into the record before sending it.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Localization;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    /// <summary>
    /// Depends on SelectedUnit, the grouped-unit members and the UnitsLoaded, UnitsAddedOrRemoved
    /// and SelectedUnitChanged events of its base class, and on the shared App.Units list.
    /// </summary>
    public class HomeViewModel : BaseUnitViewModel
    {
        #region Members

        /// <summary>
        /// Bound to the map; each pin carries the Id of its unit, and AddPin skips a unit whose Id
        /// is already present, so one unit has at most one pin.
        /// </summary>
        ObservableCollection<CustomPin> customPins = new ObservableCollection<CustomPin>();
        /// <summary>
        /// Created on first use by GotoUnitDetailsPage and reused after that.
        /// </summary>
        UnitDetailsPage unitDetailsPage;
        /// <summary>
        /// Holds a value only while the SelectedFilterUnit setter runs; the setter always resets it
        /// to null.
        /// </summary>
        Unit selectedFilterUnit;
        bool isFilteringUnits;
        bool isEditingSurveillance;
        bool isSavingCloseSurveillance;
        bool isCloseSurveillanceEnabled;
        /// <summary>
        /// Starts at the construction time and is overwritten from the record whenever a unit's
        /// surveillance is loaded.
        /// </summary>
        DateTime closeSurveillanceUntilDate = DateTime.Now;
        /// <summary>
        /// Raised with false after a unit is picked from the filter list and with true after units
        /// were added or removed; the sender is always null.
        /// </summary>
        public event EventHandler<bool> SelectedFilterUnitChanged;
        bool hasEnhancedSurveillanceEndDate;
        string searchText;


        #endregion

        #region Constructor

        /// <summary>
        /// Handlers are attached here, so every later load, selection and pin change reaches this
        /// instance; CanSelectUnit starts out following the connection state.
        /// </summary>
        public HomeViewModel()
        {
            SelectedUnitChanged += HomeViewModel_SelectedUnitChanged;
            UnitsLoaded += HomeViewModel_UnitsLoaded;
            UnitsAddedOrRemoved += Vm_UnitAddedOrRemoved;
            CanSelectUnit = App.IsConnected;
            App.ChangeOfflineMode += RaiseChangeOfflineMode;
            App.ChangeIsConnected += RaiseChangeIsConnected;
        }

        /// <summary>
        /// IsFilteringUnitsAndNotOffline is computed from OfflineMode, so both names are raised
        /// together.
        /// </summary>
        protected virtual void RaiseChangeOfflineMode(object sender, ChangeOfflineModeArgs e)
        {
            RaisePropertyChanged(nameof(OfflineMode));
            RaisePropertyChanged(nameof(IsFilteringUnitsAndNotOffline));
        }

        /// <summary>
        /// Re-reads the connection state, so selecting units is allowed only while the app is
        /// connected.
        /// </summary>
        protected virtual void RaiseChangeIsConnected(object sender, ChangeOfflineModeArgs e)
        {
            CanSelectUnit = App.IsConnected;
            RaisePropertyChanged(nameof(CanSelectUnit));
        }

        /// <summary>
        /// Clears the selection and search box
        /// </summary>
        public void ClearScreen()
        {
            SelectedUnit = null;
            IsFilteringUnits = false;
        }

        #endregion

        #region Props and Cmds

        public ObservableCollection<CustomPin> CustomPins
        {
            get { return customPins; }
            set
            {
                // ObservableCollection keeps reference equality, so only assigning the same
                // instance is ignored.
                if (Equals(CustomPins, value))
                {
                    return;
                }

                customPins = value;
                RaisePropertyChanged(nameof(CustomPins));
            }
        }

        /// <summary>
        /// Works as a one-shot action for the filter list: a picked unit is handled at once and the
        /// property is cleared again, so the list shows no lasting selection and the same unit can
        /// be picked twice in a row.
        /// </summary>
        public Unit SelectedFilterUnit
        {
            get { return selectedFilterUnit; }
            set
            {
                if (Equals(selectedFilterUnit, value))
                {
                    return;
                }

                selectedFilterUnit = value;
                RaisePropertyChanged(nameof(SelectedFilterUnit));

                // The null assignment that resets the property comes back through this setter and
                // stops here, so it has no effect.
                if (selectedFilterUnit != null)
                {
                    UnitTapped(selectedFilterUnit);
                    SelectedFilterUnitChanged?.Invoke(null, false);
                }

                selectedFilterUnit = null;
                RaisePropertyChanged(nameof(SelectedFilterUnit));
            }
        }

        public bool IsFilteringUnits
        {
            get { return isFilteringUnits; }
            set
            {
                if (isFilteringUnits == value)
                {
                    return;
                }

                isFilteringUnits = value;
                // Each read of ToggleFilterUnitsCommand builds a new Command, so raising its name
                // makes bindings fetch a fresh one.
                RaisePropertyChanged(nameof(ToggleFilterUnitsCommand));
                RaisePropertyChanged(nameof(IsFilteringUnitsAndNotOffline));
                RaisePropertyChanged(nameof(IsFilteringUnits));
            }
        }

        public bool IsFilteringUnitsAndNotOffline => !OfflineMode && IsFilteringUnits;

        public bool IsEditingSurveillance
        {
            get { return isEditingSurveillance; }
            set
            {
                if (isEditingSurveillance == value)
                {
                    return;
                }

                isEditingSurveillance = value;
                RaisePropertyChanged(nameof(IsEditingSurveillance));
            }
        }

        public bool IsSavingCloseSurveillance
        {
            get { return isSavingCloseSurveillance; }
            set
            {
                if (isSavingCloseSurveillance == value)
                {
                    return;
                }

                isSavingCloseSurveillance = value;
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
                RaisePropertyChanged(nameof(IsSavingCloseSurveillance));
            }
        }

        /// <summary>
        /// Turns false while a save is running and whenever the edit fields match the stored
        /// record.
        /// </summary>
        public bool CanSaveCloseSurveillance => !IsSavingCloseSurveillance && IsCloseSurveillanceChanged;

        /// <summary>
        /// Compares the edit fields with the record. If the on/off state differs from the unit's,
        /// there is a change. If it matches and an end date is shown, only a different end date
        /// counts. If it matches and no end date is shown, there is no change.
        /// </summary>
        public bool IsCloseSurveillanceChanged
        {
            get
            {
                if (IsCloseSurveillanceEnabled == IsCloseSurveillanceCurrentlyEnabledOnUnit)
                {
                    if (HasEnhancedSurveillanceEndDate)
                    {
                        // An exact comparison of a nullable value with the picked date, so a
                        // change to the time alone also counts as a change.
                        return SelectedUnit?.EnhancedSurveillance.EndedOn != CloseSurveillanceUntilDate;
                    }

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Turning this on takes the record's end date, if one exists, into the date field. The
        /// end-date option is shown only when that date is still ahead. For example, an EndedOn of
        /// yesterday is copied, but HasEnhancedSurveillanceEndDate stays false. Turning it off
        /// always hides the end date.
        /// </summary>
        public bool IsCloseSurveillanceEnabled
        {
            get
            {
                return isCloseSurveillanceEnabled;
            }

            set
            {
                if (isCloseSurveillanceEnabled == value)
                {
                    return;
                }

                isCloseSurveillanceEnabled = value;
                RaisePropertyChanged(nameof(IsCloseSurveillanceChanged));
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
                RaisePropertyChanged(nameof(IsCloseSurveillanceEnabled));

                if (SelectedUnit == null)
                {
                    return;
                }

                if (value)
                {
                    if (SelectedUnit.EnhancedSurveillance == null || !SelectedUnit.EnhancedSurveillance.EndedOn.HasValue)
                    {
                        HasEnhancedSurveillanceEndDate = false;
                    }
                    else
                    {
                        // Writes the field directly, so the ChangeDate merge in the
                        // CloseSurveillanceUntilDate setter is not applied here.
                        closeSurveillanceUntilDate = SelectedUnit.EnhancedSurveillance.EndedOn.Value;
                        HasEnhancedSurveillanceEndDate = closeSurveillanceUntilDate > DateTime.Now;
                    }
                }
                else
                {
                    HasEnhancedSurveillanceEndDate = false;
                }
            }
        }

        public bool HasEnhancedSurveillanceEndDate
        {
            get { return hasEnhancedSurveillanceEndDate; }
            set
            {
                if (hasEnhancedSurveillanceEndDate == value)
                {
                    return;
                }

                hasEnhancedSurveillanceEndDate = value;
                RaisePropertyChanged(nameof(IsCloseSurveillanceChanged));
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
                RaisePropertyChanged(nameof(HasEnhancedSurveillanceEndDate));
            }
        }

        /// <summary>
        /// Non-blank text switches the filter panel on, but clearing the text does not switch it
        /// off. Every change, including to null or empty, reruns SearchGroupedUnits.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                searchText = value;
                RaisePropertyChanged(nameof(SearchText));

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    IsFilteringUnits = true;
                }

                SearchGroupedUnits(searchText);
            }
        }

        /// <summary>
        /// These getters create a new Command on every read.
        /// </summary>
        public Command ToggleFilterUnitsCommand => new Command(ToggleFilterUnits);

        public Command ToggleEditSurveillanceCommand => new Command(ToggleEditSurveillance);

        public Command RoutesCommand => new Command(async () => await GotoUnitDetailsPage());

        public Command SaveEnhancedSurveillanceCommand => new Command(async () => await SaveEnhancedSurveillance());

        /// <summary>
        /// Reads the field rather than a notifying property, so code that changes the enabled state
        /// raises this name itself.
        /// </summary>
        public Color CloseSurveillanceColor
        {
            get
            {
                return isCloseSurveillanceEnabled ? Styles.Green : Styles.ButtonColor;
            }
        }

        /// <summary>
        /// The date picker writes here; the value goes through ChangeDate with the current value,
        /// and CloseSurveillanceUntilTime, read from the same field, is notified as well.
        /// </summary>
        public DateTime CloseSurveillanceUntilDate
        {
            get
            {
                return closeSurveillanceUntilDate;
            }

            set
            {
                if (DateTime.Equals(closeSurveillanceUntilDate, value))
                {
                    return;
                }

                this.closeSurveillanceUntilDate = this.closeSurveillanceUntilDate.ChangeDate(value);
                RaisePropertyChanged(nameof(IsCloseSurveillanceChanged));
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
                RaisePropertyChanged(nameof(CloseSurveillanceUntilTime));
                RaisePropertyChanged(nameof(CloseSurveillanceUntilDate));
            }
        }

        /// <summary>
        /// Exposes the time of day of the same field for the time picker; the setter notifies only
        /// the time, not the date.
        /// </summary>
        public TimeSpan CloseSurveillanceUntilTime
        {
            get
            {
                return CloseSurveillanceUntilDate.TimeOfDay;
            }

            set
            {
                if (TimeSpan.Equals(CloseSurveillanceUntilTime, value))
                {
                    return;
                }

                // Only the time part is replaced here.
                this.closeSurveillanceUntilDate = this.CloseSurveillanceUntilDate.ChangeTime(value);
                RaisePropertyChanged(nameof(IsCloseSurveillanceChanged));
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
                RaisePropertyChanged(nameof(CloseSurveillanceUntilTime));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// For each unit, a selected unit gains a pin and is added to the stored filter, and a
        /// deselected unit loses its pin and is removed from it. One notification with true follows
        /// the whole batch.
        /// </summary>
        void Vm_UnitAddedOrRemoved(object sender, IEnumerable<Unit> units)
        {
            foreach (var unit in units)
            {
                AddOrRemovePin(unit);
            }
            SelectedFilterUnitChanged?.Invoke(null, true);
        }

        /// <summary>
        /// SetSelectedUnits runs first because UpdatePins reads the IsSelected flags it restores.
        /// </summary>
        void HomeViewModel_UnitsLoaded(object sender, EventArgs e)
        {
            SetSelectedUnits();

            LoadGroupedUnits();
            UpdatePins();

            // When groups exist but no group is selected and no group has selected items, the
            // filter panel opens so the user can choose units.
            if (GroupedUnits?.Any() == true)
            {
                if (!GroupedUnits.Any(b => b.IsSelected))
                {
                    if (!GroupedUnits.Any(b => b.HasSelectedItems))
                    {
                        IsFilteringUnits = true;
                    }
                }
            }
        }

        /// <summary>
        /// Restores selection from the stored unit Ids. For example, with stored Ids 3 and 7 and
        /// units 3, 5 and 7, units 3 and 7 become selected and 5 is cleared. With no stored Ids,
        /// the existing flags stay as they are.
        /// </summary>
        void SetSelectedUnits()
        {
            var inFilterUnits = LocalStorageHelper.InFilterUnits;

            if (App.Units == null || !App.Units.Any() || inFilterUnits == null || !inFilterUnits.Any())
            {
                return;
            }

            foreach (var unit in App.Units)
            {
                unit.IsSelected = inFilterUnits.Contains(unit.Id);
            }
        }

        /// <summary>
        /// Clearing the selection returns here without doing anything. A new selection leaves edit
        /// mode, fetches the unit details and then loads the surveillance record in that order,
        /// before the dependent names are raised.
        /// </summary>
        async void HomeViewModel_SelectedUnitChanged(object sender, EventArgs e)
        {
            if (SelectedUnit == null)
            {
                return;
            }

            IsEditingSurveillance = false;
            await GetUnitDetails();
            await GetEnhancedSurveillanceForUnit();
            // GetEnhancedSurveillanceForUnit does not raise CanSaveCloseSurveillance, so it is
            // raised here after the load.
            RaisePropertyChanged(nameof(IsCloseSurveillanceEnabled));
            RaisePropertyChanged(nameof(CloseSurveillanceColor));
            RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
        }

        async Task GetUnitDetails()
        {
            if (SelectedUnit == null)
            {
                return;
            }

            // Replaces App.SelectedUnit with a fresh copy fetched by the Id of the current
            // selection.
            App.SelectedUnit = await App.DataService.GetUnit(SelectedUnit.Id);
            RaisePropertyChanged(nameof(SelectedUnit));
        }

        /// <summary>
        /// Toggling the filter panel always clears the selection and leaves surveillance editing.
        /// </summary>
        void ToggleFilterUnits()
        {
            SelectedUnit = null;
            IsFilteringUnits = !IsFilteringUnits;
            IsEditingSurveillance = false;
        }

        /// <summary>
        /// Tag units never enter edit mode. Entering edit mode never asks anything. Leaving it with
        /// unsaved changes asks first: a true result leaves edit mode, and false keeps editing.
        /// Leaving edit mode does not restore the edited fields.
        /// </summary>
        async void ToggleEditSurveillance()
        {
            if (SelectedUnit?.IsTag ?? false)
            {
                return;
            }

            if (IsEditingSurveillance && IsCloseSurveillanceChanged)
            {
                bool cancelChanges = await App.DisplayAlert("HomeViewModel.ToggleEditSurveillance", AppResources.UnsavedChangesTitle, AppResources.UnsavedChangesDescription, AppResources.Cancel, AppResources.Close);
                if (!cancelChanges)
                {
                    return;
                }
            }

            IsEditingSurveillance = !IsEditingSurveillance;
        }

        /// <summary>
        /// CanSaveCloseSurveillance is false from the start of the save to its end. A failed date
        /// check returns before any progress is shown, and the finally block still resets the flag.
        /// </summary>
        async Task SaveEnhancedSurveillance()
        {
            try
            {
                IsSavingCloseSurveillance = true;
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));

                if (!await CheckCloseSurveillanceDateTime())
                {
                    return;
                }

                StartProgress();
                // Changes the unit's record in place before it is sent.
                UpdateEnhancedSurveillanceProperties();

                // A null result counts as a failed save.
                var enhancedSurveillance = await App.DataService.SaveEnhancedSurveillance(SelectedUnit.EnhancedSurveillance);
                if (enhancedSurveillance == null)
                {
                    await App.DisplayAlert("HomeViewModel.SaveEnhancedSurveillance", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
                    // After a failed save the state is reloaded from the server: the local object
                    // holds the edits UpdateEnhancedSurveillanceProperties made, so it is dropped
                    // first.
                    SelectedUnit.EnhancedSurveillance = null;
                    await GetEnhancedSurveillanceForUnit();
                }
                else
                {
                    SelectedUnit.EnhancedSurveillance = enhancedSurveillance;
                }

                await FinishProgress();
                RaisePropertyChanged(nameof(CloseSurveillanceColor));

                if (!App.IsRunningTests)
                {
                    // A short pause before edit mode closes, skipped when tests are running.
                    await Task.Delay(500);
                }

                // By this point the shown state matches the saved or reloaded record, so
                // IsCloseSurveillanceChanged is false and the toggle closes editing without asking
                // about unsaved changes.
                ToggleEditSurveillance();
            }
            catch (Exception ex)
            {
                // On an exception the error is logged and progress is ended, but edit mode stays
                // open and the local record keeps the edits.
                App.Logger.Log(LogType.Exception, "HomeViewModel/SaveEnhancedSurveillance", ex.ToString(), ex);
                await FinishProgress();
            }
            finally
            {
                IsSavingCloseSurveillance = false;
                RaisePropertyChanged(nameof(CanSaveCloseSurveillance));
            }
        }

        /// <summary>
        /// Turns the edit state into EndedOn: enabled with an end date uses the picked date,
        /// enabled without one uses null for an open-ended period, and disabled uses one minute
        /// ago. For example, disabling at 14:30 stores 14:29, which ends the period at once.
        /// UnitCode is copied because the record counts as active only when it has one.
        /// </summary>
        void UpdateEnhancedSurveillanceProperties()
        {
            if (IsCloseSurveillanceEnabled)
            {
                if (HasEnhancedSurveillanceEndDate)
                {
                    SelectedUnit.EnhancedSurveillance.EndedOn = CloseSurveillanceUntilDate;
                }
                else
                {
                    SelectedUnit.EnhancedSurveillance.EndedOn = null;
                }
            }
            else
            {
                SelectedUnit.EnhancedSurveillance.EndedOn = DateTime.Now.AddMinutes(-1);
            }

            SelectedUnit.EnhancedSurveillance.UnitCode = SelectedUnit.UnitCode;
        }

        /// <summary>
        /// Fetches the record only when the unit holds none; an empty result becomes a new record
        /// with IsNew set. The edit fields are then seeded through their fields rather than their
        /// setters, so the IsCloseSurveillanceEnabled setter does not recompute the end-date flag
        /// during the load.
        /// </summary>
        async Task GetEnhancedSurveillanceForUnit()
        {
            try
            {
                if (SelectedUnit == null)
                {
                    return;
                }

                if (SelectedUnit.EnhancedSurveillance == null)
                {
                    var unit = SelectedUnit;
                    var enhancedSurveillance = await App.DataService.GetEnhancedSurveillance(unit.UnitCode);
                    // The selection may have been cleared or changed while the request was
                    // running. This check keeps the result from being written to a unit that is
                    // no longer selected.
                    if (SelectedUnit != unit)
                    {
                        return;
                    }

                    if (enhancedSurveillance != null)
                    {
                        SelectedUnit.EnhancedSurveillance = enhancedSurveillance;
                    }
                    else
                    {
                        SelectedUnit.EnhancedSurveillance = new EnhancedSurveillance()
                        {
                            IsNew = true
                        };
                    }
                }

                // A null EndedOn makes the lifted comparison false, so no end date is shown.
                HasEnhancedSurveillanceEndDate = SelectedUnit.EnhancedSurveillance?.EndedOn > DateTime.Now;
                // With no end date, the picker starts at the current time.
                closeSurveillanceUntilDate = SelectedUnit.EnhancedSurveillance?.EndedOn ?? DateTime.Now;
                isCloseSurveillanceEnabled = IsCloseSurveillanceCurrentlyEnabledOnUnit;
                RaisePropertyChanged(nameof(IsCloseSurveillanceEnabled));
                RaisePropertyChanged(nameof(CloseSurveillanceUntilDate));
                RaisePropertyChanged(nameof(CloseSurveillanceUntilTime));
                RaisePropertyChanged(nameof(CloseSurveillanceColor));
            }
            catch (Exception ex)
            {
                // On an exception the error is logged, and the edit fields keep their previous
                // values.
                App.Logger.Log(LogType.Exception, "HomeViewModel/GetEnhancedSurveillanceForUnit", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// The unit counts as under surveillance only when its record has a UnitCode. A null
        /// EndedOn means open-ended and active; otherwise the record is active while EndedOn is
        /// ahead. A new record made in GetEnhancedSurveillanceForUnit has no UnitCode set there, so
        /// it counts as inactive.
        /// </summary>
        bool IsCloseSurveillanceCurrentlyEnabledOnUnit
        {
            get
            {
                if (SelectedUnit != null)
                {
                    if (!string.IsNullOrEmpty(SelectedUnit.EnhancedSurveillance?.UnitCode))
                    {
                        if (SelectedUnit.EnhancedSurveillance?.EndedOn == null)
                        {
                            return true;
                        }
                        else
                        {
                            return SelectedUnit.EnhancedSurveillance?.EndedOn > DateTime.Now;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// An enabled period with an end date must end at least two minutes from now. For example,
        /// at 10:00 an end of 10:01 is rejected with an alert and 10:05 is accepted.
        /// </summary>
        async Task<bool> CheckCloseSurveillanceDateTime()
        {
            if (SelectedUnit == null)
            {
                return false;
            }

            if (IsCloseSurveillanceEnabled && HasEnhancedSurveillanceEndDate)
            {
                if (CloseSurveillanceUntilDate < DateTime.Now.AddMinutes(2))
                {
                    await App.DisplayAlert(nameof(HomeViewModel), AppResources.InvalidDate, AppResources.InvalidDateDescription, AppResources.Ok);
                    return false;
                }
            }

            if (!IsCloseSurveillanceEnabled)
            {
                // A missing record gives null, which is not equal to 0, so this branch applies
                // only to a record whose Id is 0. Disabling such a record with a date under two
                // minutes away quietly leaves edit mode and skips the save.
                if (SelectedUnit?.EnhancedSurveillance?.Id == 0)
                {
                    if (CloseSurveillanceUntilDate < DateTime.Now.AddMinutes(2))
                    {
                        IsEditingSurveillance = false;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The same page instance is reloaded with LoadData before each push.
        /// </summary>
        async Task GotoUnitDetailsPage()
        {
            if (unitDetailsPage == null)
            {
                unitDetailsPage = new UnitDetailsPage();
            }

            unitDetailsPage.LoadData();
            await App.PushModal(unitDetailsPage);
        }

        /// <summary>
        /// Rebuilds the pins in place: every pin is removed one at a time, then one is added for
        /// each selected unit. The bound map therefore gets one notification per item instead of
        /// losing the collection instance. When App.Units is null or empty, the existing pins are
        /// left untouched.
        /// </summary>
        public void UpdatePins()
        {
            if (App.Units == null || !App.Units.Any())
            {
                return;
            }

            var selectedUnits = App.Units?.Where(x => x.IsSelected);
            if (CustomPins?.Any() == true)
            {
                // The Ids are copied first because RemovePin changes the collection that is being
                // read.
                foreach (var pinId in CustomPins.Select(x => x.Id).ToArray())
                {
                    RemovePin(pinId);
                }
            }

            foreach (var unit in selectedUnits)
            {
                AddPin(unit);
            }
        }

        void AddOrRemovePin(Unit unit)
        {
            if (unit.IsSelected)
            {
                AddPin(unit);
                LocalStorageHelper.AddUnitToFilter(unit.Id);
            }
            else
            {
                RemovePin(unit);
                LocalStorageHelper.RemoveUnitFromFilter(unit.Id);
            }
        }

        /// <summary>
        /// The pin keeps the unit as its BindingContext, which Pin_MarkerClicked reads back to
        /// select that unit.
        /// </summary>
        void AddPin(Unit unit)
        {
            try
            {
                if (CustomPins?.Any(b => b.Id == unit.Id) == true)
                {
                    return;
                }

                var pin = new CustomPin
                {
                    Id = unit.Id,
                    Type = PinType.Place,
                    Position = unit.Position,
                    Name = unit.UnitName,
                    Label = unit.UnitName,
                    BindingContext = unit,
                    Image = MapMarkerImageHelper.GetMapMarkerImage(unit),
                };

                pin.MarkerClicked += Pin_MarkerClicked;
                CustomPins.Add(pin);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "HomeViewModel/AddPin", ex.ToString(), ex);
            }
        }

        void RemovePin(Unit unit)
        {
            RemovePin(unit.Id);
        }

        /// <summary>
        /// Removes every pin with the given Id. The matches are copied with ToList because removing
        /// items while the deferred query is still reading the collection would throw.
        /// </summary>
        void RemovePin(int id)
        {
            try
            {
                var relatedPins = CustomPins?.Where(b => b.Id == id);
                if (relatedPins?.Any() != true)
                {
                    return;
                }

                foreach (var pin in relatedPins.ToList())
                {
                    CustomPins.Remove(pin);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "HomeViewModel/RemovePin", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// The sender is expected to be a Pin. Setting SelectedUnit starts notifications and loads,
        /// so the assignment is posted to the main thread.
        /// </summary>
        internal void Pin_MarkerClicked(object sender, PinClickedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedUnit = (Unit)((Pin)sender).BindingContext;
            });
        }

        #endregion
    }
}
