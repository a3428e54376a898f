using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    /// <summary>
    /// Keeps a flat list where group header units are followed by their children when expanded;
    /// selection state lives on the units shared through App.
    /// </summary>
    public abstract class BaseUnitViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the appicon.
        /// </summary>
        /// <value>The appicon.</value>
        public string AppIcon
        {
            get
            {
                return "app_icon_galdelin";
            }
        }

        /// <summary>
        /// Gets or sets the grouped units.
        /// </summary>
        /// <value>The grouped units.</value>
        public ObservableCollection<Unit> GroupedUnits
        {
            get { return _groupedUnits; }
            set
            {
                // Change notifications fire only when a different collection instance is assigned;
                // edits inside the same collection do not raise NoGroupedUnits.
                if (Equals(GroupedUnits, value))
                    return;

                _groupedUnits = value;

                RaisePropertyChanged(nameof(NoGroupedUnits));
                RaisePropertyChanged(nameof(ToggleSelectUnitCommand));
                RaisePropertyChanged(nameof(GroupedUnits));
            }
        }

        /// <summary>
        /// Gets the unit notifications.
        /// </summary>
        /// <value>The unit notifications.</value>
        public ObservableCollection<EventNotification> UnitNotifications
        {
            get
            {
                // Reading this property may rebuild GroupedUnits and raise UnitsLoaded when App
                // has newer units than this instance last saw.
                CheckUnitsUpdated();
                return _unitNotifications;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are no grouped units to display.
        /// </summary>
        /// <value><c>true</c> if there are no grouped units; otherwise, <c>false</c>.</value>
        public bool NoGroupedUnits
        {
            // Stays false while loading or refreshing so an empty list is not reported as "no
            // units" mid-load.
            get { return (GroupedUnits == null || !GroupedUnits.Any()) && !IsRefreshing && !IsBusy; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can select unit.
        /// </summary>
        /// <value><c>true</c> if this instance can select unit; otherwise, <c>false</c>.</value>
        public bool CanSelectUnit
        {
            get => _canSelectUnit;
            set
            {
                if (_canSelectUnit == value)
                    return;

                _canSelectUnit = value;

                RaisePropertyChanged(nameof(CanSelectUnit));
            }
        }
        private bool _canSelectUnit;

        /// <summary>
        /// Gets the toggle select unit command.
        /// </summary>
        /// <value>The toggle select unit command.</value>
        public Command<Unit> ToggleSelectUnitCommand
        {
            get
            {
                // A new command instance is created on every read, which is why GroupedUnits
                // raises this property to rebind.
                return new Command<Unit>((Unit unit) =>
                {
                    ToggleSelectUnit(unit);
                });
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when selected unit changed.
        /// </summary>
        public event EventHandler SelectedUnitChanged;

        /// <summary>
        /// Occurs when the units are loaded.
        /// </summary>
        public event EventHandler UnitsLoaded;

        /// <summary>
        /// Occurs when the units selection is changed.
        /// </summary>
        public event EventHandler<IEnumerable<Unit>> UnitsAddedOrRemoved;

        #endregion

        /// <summary>
        /// The unit notifications.
        /// </summary>
        private ObservableCollection<EventNotification> _unitNotifications;

        /// <summary>
        /// The grouped units.
        /// </summary>
        private ObservableCollection<Unit> _groupedUnits = new ObservableCollection<Unit>();

        /// <summary>
        /// The update units interval seconds.
        /// </summary>
        private int updateUnitsIntervalSeconds = 30;

        /// <summary>
        /// The last time we retrieved the units.
        /// </summary>
        private DateTime unitsRetrieved = DateTime.MinValue;

        /// <summary>
        /// The last time we retrieved the unit notifications.
        /// </summary>
        private DateTime unitNotificationsRetrieved;

        /// <summary>
        /// Whether the units are currently being loaded.
        /// </summary>
        private bool isloadingUnits;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BaseUnitViewModel()
        {
            PullToRefreshCommand = new Command(async () =>
            {
                await RefreshUnits();
            });
        }

        /// <summary>
        /// Gets or sets the selected unit.
        /// </summary>
        /// <value>The selected unit.</value>
        public Unit SelectedUnit
        {
            get { return App.SelectedUnit; }
            set
            {
                if (Equals(SelectedUnit, value))
                    return;

                App.SelectedUnit = value;

                SelectedUnitChanged?.Invoke(this, EventArgs.Empty);

                RaisePropertyChanged(nameof(IsUnitSelected));
                RaisePropertyChanged(nameof(SelectedUnit));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a unit is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is unit selected; otherwise, <c>false</c>.</value>
        public bool IsUnitSelected
        {
            get { return SelectedUnit != null; }
        }

        /// <summary>
        /// Checks to see if there are updated units.
        /// </summary>
        private void CheckUnitsUpdated()
        {
            // unitsRetrieved starts at DateTime.MinValue, so the first read with any units
            // triggers a rebuild.
            if (App.UnitsRetrieved > unitsRetrieved && App.Units != null && App.Units.Any())
            {
                unitsRetrieved = App.UnitsRetrieved;

                LoadGroupedUnits();

                UnitsLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Loads the units.
        /// </summary>
        public async Task LoadUnits(bool refresh = false)
        {
            try
            {
                // Without refresh, a call within 30 seconds of the last retrieval returns; e.g.
                // retrieved at 10:00:00, calls before 10:00:30 do nothing.
                if (App.OfflineMode || (!refresh && DateTime.UtcNow < App.UnitsRetrieved.AddSeconds(updateUnitsIntervalSeconds)))
                {
                    return;
                }

                // This compares against now plus updateUnitsIntervalSeconds minutes, so the busy
                // flag is cleared only when the stored retrieval time lies that far ahead.
                if (App.UnitsRetrieved > DateTime.UtcNow.AddMinutes(updateUnitsIntervalSeconds))
                {
                    isloadingUnits = false;
                }

                // Blocks overlapping loads; a pull-to-refresh during a load returns with
                // IsRefreshing still set until RefreshUnits resets it.
                if (isloadingUnits)
                {
                    return;
                }

                isloadingUnits = true;

                DateTime start = DateTime.UtcNow;
                IsBusy = true;
                RaisePropertyChanged(nameof(NoGroupedUnits));

                await App.LoadUnitsAtOnce();

                // Notifications are fetched only after the units are loaded, since the loop reads
                // App.Units.
                await SetNotificationsForUnit();

                UnitsLoaded?.Invoke(this, EventArgs.Empty);
                App.Logger.LogPerformance("LoadUnitsPerUnitId", start);
                isloadingUnits = false;
                IsBusy = false;
                IsRefreshing = false;
                RaisePropertyChanged(nameof(NoGroupedUnits));
            }
            catch (Exception e)
            {
                isloadingUnits = false;
                IsBusy = false;
                App.Logger.Log(LogType.Exception, "BaseUnitViewModel/LoadUnits", e.ToString(), e);
            }
        }

        /// <summary>
        /// Sets the notifications for units.
        /// </summary>
        private async Task SetNotificationsForUnit()
        {
            try
            {
                DateTime start = DateTime.UtcNow;
                List<EventNotification> notificationForUnits = new List<EventNotification>();

                // One request per unit runs in sequence, so load time grows with the number of
                // units.
                foreach (Unit unit in App.Units)
                {
                    App.Logger.Log(LogType.Info, "BaseUnitViewModel/SetNotificationsForUnit", unit.UnitCode);

                    IEnumerable<EventNotification> notifications = await App.DataService.GetNotifications(unit.UnitCode);
                    if (notifications != null)
                    {
                        notificationForUnits.AddRange(notifications);
                    }

                    // Runs even when the fetch returned null, which leads to creating the
                    // notification for that unit.
                    await UpsertContactOnPrivateSwitchNotification(unit, notifications);
                }
               
                unitNotificationsRetrieved = DateTime.UtcNow;
                App.UnitNotificationsRetrieved = unitNotificationsRetrieved;

                // When no unit returned notifications, the previous collections are kept rather
                // than cleared.
                if (notificationForUnits.Any())
                {
                    App.UnitNotifications = new ObservableCollection<EventNotification>(notificationForUnits);
                    _unitNotifications = new ObservableCollection<EventNotification>(notificationForUnits);
                }
                App.Logger.LogPerformance("BaseUnitViewModel/SetNotificationsForUnit", start);
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, "BaseUnitViewModel/SetNotificationsForUnit", e.ToString(), e);
            }
        }

        /// <summary>
        /// Upserts the contact on private switch notification.
        /// </summary>
        private static async Task UpsertContactOnPrivateSwitchNotification(Unit unit, IEnumerable<EventNotification> notifications)
        {
            // Only notifications carrying this app's label count, so a "CAMP" entry for another
            // label still leads to a new one being created.
            if(notifications is null || notifications.Any(x => x.EventCode == "CAMP" && x.AppLabel == App.Label) is false)
            {
                var toCreate = new EventNotification[]
                {
                    new EventNotification
                    {
                        EventCode = "CAMP",
                        UnitCode = unit.UnitCode,
                        IsEnabled = true,
                        NotificationType = 4,
                        MaxFrequency = (int)NotificationFrequency.Never,
                        AppLabel = App.Label
                    }
                };

                await App.DataService.CreateEventNotifications(toCreate);
            }
            else if (notifications.Any(x => x.EventCode == "CAMP" && x.IsEnabled is false && x.AppLabel == App.Label))
            {
                var toUpdate = notifications.Where(x => x.EventCode == "CAMP" && x.IsEnabled is false && x.AppLabel == App.Label).ToArray();
                foreach (var x in toUpdate)
                {
                    x.IsEnabled = true;
                }

                await App.DataService.UpdateEventNotifications(toUpdate);
            }
        }

        /// <summary>
        /// Loads the grouped units.
        /// </summary>
        public async void LoadGroupedUnits()
        {
            try
            {
                // When App has no units, this loads them first; callers do not wait because the
                // method is async void.
                if(App.Units is null || App.Units.Count is 0)
                {
                    await App.LoadUnitsAtOnce();
                }

                if (App.Units == null || !App.Units.Any())
                    return;

                ObservableCollection<Unit> grouped = new ObservableCollection<Unit>();
                // Start value chosen to differ from any real label so the first unit always opens
                // a new group.
                string currGroup = "-$#";
                Unit groupUnit = null;
                bool hasSelectedItems = false;

                // Sorting by GroupLabel keeps each group contiguous, so one header per distinct
                // label is produced.
                foreach (var unit in App.Units.OrderBy(b => b.GroupLabel))
                {
                    if (unit.GroupLabel != currGroup)
                    {
                        hasSelectedItems = false;

                        currGroup = unit.GroupLabel;

                        // Units with a blank label go under the localized "MyObjects" header.
                        string groupName = string.IsNullOrWhiteSpace(unit.GroupLabel) ? AppResources.MyObjects : currGroup;

                        groupUnit = new Unit
                        {
                            UnitName = groupName,
                            GroupLabel = currGroup,
                            IsGroup = true,
                            IsSelected = true,
                            HasSelectedItems = true
                        };

                        grouped.Add(groupUnit);
                    }

                    if (unit.IsSelected)
                    {
                        hasSelectedItems = true;
                    }

                    if (!unit.IsSelected && groupUnit != null)
                    {
                        groupUnit.IsSelected = false;
                    }

                    if (groupUnit != null)
                    {
                        // HasSelectedItems means partly selected: some children selected but not
                        // all. A fully selected group shows false.
                        groupUnit.HasSelectedItems = hasSelectedItems && !groupUnit.IsSelected;
                    }
                }

                GroupedUnits = new ObservableCollection<Unit>(grouped);
            }
            catch (Exception e)
            {
                // Logged here, since an exception leaving async void cannot be caught by the caller.
                App.Logger.Log(LogType.Exception, "BaseUnitViewModel/LoadGroupedUnits", e.ToString(), e);
            }
        }

        /// <summary>
        /// Invoked when a unit is tapped.
        /// </summary>
        public void UnitTapped(Unit unit)
        {
            if (unit.IsGroup)
            {
                ToggleExpandUnits(unit);
            }
            else
            {
                ToggleSelectSingleUnit(unit);
            }
        }

        /// <summary>
        /// Toggles the expansion of a unit group.
        /// </summary>
        /// <param name="unitGroup">Unit group.</param>
        public void ToggleExpandUnits(Unit unitGroup)
        {
            // Taps are ignored while loading so the list is not edited during a rebuild.
            if (IsBusy)
                return;

            unitGroup.IsExpanded = !unitGroup.IsExpanded;

            if (GroupedUnits == null)
                return;

            int i = GroupedUnits.IndexOf(unitGroup);
            var newList = GroupedUnits.ToList();
            
            // Children come from App.Units, not from GroupedUnits; a collapse removes the group's
            // rows from the list, however many App.Units holds now.
            IEnumerable<Unit> units = App.Units.Where(b => !b.IsGroup && b.GroupLabel == unitGroup.GroupLabel);

            if (units == null || !units.Any())
                return;

            if (unitGroup.IsExpanded)
            {
                // Children are placed right after their header, e.g. header at index 2 puts
                // children at 3 onward.
                newList.InsertRange(i + 1, units);
            }
            else
            {
                // Removes the group's child rows that follow the header, even after a refresh
                // changed how many children the group has.
                newList.RemoveAll(b => !b.IsGroup && b.GroupLabel == unitGroup.GroupLabel);
            }

            GroupedUnits = new ObservableCollection<Unit>(newList);
        }

        /// <summary>
        /// Toggles the select unit.
        /// </summary>
        /// <param name="unit">Unit.</param>
        private void ToggleSelectUnit(Unit unit)
        {
            if (unit.IsGroup)
            {
                ToggleSelectUnitGroup(unit);
            }
            else
            {
                ToggleSelectSingleUnit(unit);
            }
        }

        /// <summary>
        /// Toggles the select unit group.
        /// </summary>
        /// <param name="unit">Unit.</param>
        private void ToggleSelectUnitGroup(Unit unit)
        {
            if (IsBusy)
                return;

            unit.IsSelected = !unit.IsSelected;
            unit.HasSelectedItems = false;

            // Get the children units to select/deselect
            IEnumerable<Unit> children = GetChildUnits(unit);

            // Holds only children whose state actually changed; the event reports these, whether
            // they were selected or cleared.
            List<Unit> changedChildren = new List<Unit>();

            // Toggle selected on child units
            foreach (var item in children)
            {
                if (item.IsSelected != unit.IsSelected)
                {
                    item.IsSelected = unit.IsSelected;
                    changedChildren.Add(item);
                }
            }

            // Raised with a null sender, so handlers must not rely on it.
            UnitsAddedOrRemoved?.Invoke(null, changedChildren);
        }

        /// <summary>
        /// Toggles the selected status of a single unit.
        /// </summary>
        /// <param name="unit">Unit.</param>
        private void ToggleSelectSingleUnit(Unit unit)
        {
            if (IsBusy)
                return;

            unit.IsSelected = !unit.IsSelected;
            UnitsAddedOrRemoved?.Invoke(null, new List<Unit> { unit });

            // Update Group unit's selected field
            UpdateGroupSelection(unit);
        }

        /// <summary>
        /// Updates the group selected flag. If no member of the group is selected, the group shouldn't be selected.
        /// </summary>
        /// <param name="unit">Unit.</param>
        private void UpdateGroupSelection(Unit unit)
        {
            if (App.Units == null || !App.Units.Any() || GroupedUnits == null)
                return;

            IEnumerable<Unit> children = GetChildUnits(unit);

            Unit group = GroupedUnits?.FirstOrDefault(b => b.IsGroup && b.GroupLabel == unit.GroupLabel);

            if (group == null)
                return;

            int numChildrenSelected = children.Count(b => b.IsSelected);

            // An empty group counts as fully selected, since zero of zero children matches.
            group.IsSelected = children.Count() == numChildrenSelected;
            // HasSelectedItems means partly selected, so a fully selected group shows false.
            group.HasSelectedItems = !group.IsSelected && numChildrenSelected > 0;
        }

        /// <summary>
        /// Gets the child units.
        /// </summary>
        /// <returns>The child units.</returns>
        /// <param name="unit">Unit.</param>
        public IEnumerable<Unit> GetChildUnits(Unit unit)
        {
            if (App.Units == null || !App.Units.Any())
                return new List<Unit>();

            // Lazy query against App.Units; each enumeration reads the current list.
            return App.Units.Where(b => !b.IsGroup && b.GroupLabel == unit.GroupLabel);
        }

        /// <summary>
        /// Refresh the list of units.
        /// </summary>
        public async Task RefreshUnits()
        {
            IsRefreshing = true;

            await LoadUnits(true);

            IsRefreshing = false;
        }

        /// <summary>
        /// Searches the grouped units.
        /// </summary>
        /// <param name="searchText">Search text.</param>
        public void SearchGroupedUnits(string searchText)
        {
            // An empty search restores the grouped view; the rebuild is async, so NoGroupedUnits
            // may be raised before it finishes.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                LoadGroupedUnits();
                RaisePropertyChanged(nameof(NoGroupedUnits));
                return;
            }

            if (App.Units == null)
                return;

            var search = searchText.NormalizeForSearch();

            // A unit matches if name, code or group label contains the normalized text; results
            // are flat, without group headers.
            List<Unit> filteredUnits = App.Units.Where(b => (b.UnitName != null && b.UnitName.NormalizeForSearch().Contains(search))
                                                         || (b.UnitCode != null && b.UnitCode.NormalizeForSearch().Contains(search))
                                                         || (b.GroupLabel != null && b.GroupLabel.NormalizeForSearch().Contains(search)))
                                                .ToList();

            GroupedUnits = new ObservableCollection<Unit>(filteredUnits);

            RaisePropertyChanged(nameof(NoGroupedUnits));
        }
    }
}
