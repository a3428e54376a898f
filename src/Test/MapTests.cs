/*
 * Drives the home screen's unit list and map through HomeViewModel and HomeView directly, by
 * setting properties, running commands and calling event handlers in place of user taps, then
 * checks selected-unit counts, grouped-list row counts, map pins and away-mode state. Run,
 * PrepareMapTest and AwayModeTest read the active HomeView and its view model into shared fields.
 * RemoveItemFromListAndMapTest, UpdatePinColorTest and UpdatePinLocationTest reuse those fields
 * without setting them, so they must run after a test that called PrepareMapTest. Unit data is
 * changed by giving a list to the demo client through UpdateUnits and refreshing the view model.
 */
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Test
{
    /// <summary>
    /// The fields are shared between the public tests and the helpers, so one instance is meant to
    /// run its tests one after another and not at the same time.
    /// </summary>
    public class MapTests : BaseTest
    {
        /// <summary>
        /// Name of the first group row, read from the localized resources when the instance is
        /// built; rows are matched by UnitName, so this must equal that group's UnitName in the
        /// current language.
        /// </summary>
        readonly string group0 = AppResources.MyObjects;


        /// <summary>
        /// Set by Run, PrepareMapTest and AwayModeTest from the active view; the helpers and the
        /// remaining tests use it without a null check.
        /// </summary>
        private HomeViewModel vm;
        private HomeView homeView;

        /// <summary>
        /// Pause used by PrepareMapTest and UpdateUnits; every public test except AwayModeTest
        /// stores its delay argument here first.
        /// </summary>
        private int _delay;

        /// <summary>
        /// Names of a plain unit and a tag inside group0; PrepareMapTest and AwayModeTest switch to
        /// the demo pair in AppMode.Test, while Run always uses the first pair.
        /// </summary>
        private string unit;
        private string tag;

        public MapTests(string testName, TestType testType) : base(testName, testType)
        {

        }

        /// <summary>
        /// Walks the list and filter panel from a clean start: searching, selecting and deselecting
        /// one result, expanding and collapsing groups, selecting a whole group and single units,
        /// and checking that map pins follow the selection. The expected numbers describe one fixed
        /// test data set.
        /// </summary>
        public async Task Run(int delay)
        {
            _delay = delay;

            // Expected shape of the data: ten groups and 100 units in all, three units in group0
            // and nine in Group1; the search text is expected to match eleven rows.
            int group0UnitCount = 3;
            string group1 = "Group1";
            int group1UnitCount = 9;
            unit = "Audi 97";
            tag = "Audi 98";
            int unitGroupCount = 10;
            int unitCount = 100;
            string searchText = "code 9";
            int searchCount = 11;
            string searchedItem = "Audi 9";

            await GotoTab<HomeView>();

            // A direct cast, so navigation must have left a HomeView active, or an
            // InvalidCastException ends the test.
            homeView = (HomeView)App.Instance.ActiveView;
            vm = (HomeViewModel)homeView.BindingContext;

            vm.SelectedUnit = null;

            // Clears the selection and collapses the groups so the counts start from a known
            // state; if CheckTestData then reports a selected unit, Run returns without running
            // any of the later steps.
            await DeselectAllUnits(100);

            // All units should be deselected initially            
            if (!await CheckTestData(App.Units.Count(b => b.IsSelected), 0, "0 units should be selected"))
                return;

            await Task.Delay(delay);

            // FilterPanel should be expanded initially, and LocationPanel should not be visible
            await Assert(vm.SelectedUnit == null, "SelectedUnit should be null");
            await Assert(vm.IsBusy == false, "IsBusy should be false");
            await Assert(vm.IsEditingSurveillance == false, "IsEditingSurveillance should be false");
            await Assert(vm.IsFilteringUnits == true, "IsFilteringUnits should be true");
            await Assert(vm.IsRefreshing == false, "IsRefreshing should be false");
            await Assert(vm.IsUnitSelected == false, "IsUnitSelected should be false");

            await Task.Delay(delay);

            // Should contain 10 groups
            await WaitUntil(() =>
            {
                // GroupedUnits can still be null right after navigation, so the check returns
                // false until the list exists and holds exactly ten collapsed group rows.
                var units = vm.GroupedUnits;
                if (units == null)
                    return false;

                return units.Count() == unitGroupCount;
            }, ToString(), $"vm.GroupedUnits?.Count() == {unitGroupCount}");


            await Assert(App.Units.Count(), unitCount, $"Units should contain {unitCount} items");

            // Search text
            vm.SearchText = searchText;

            // Gives the view model time to apply the search before the row count is compared with
            // searchCount.
            await Task.Delay(delay);

            // Should contain 11 units and no groups              
            await Assert(vm.GroupedUnits.Count(), searchCount);

            // Select the unit
            await Task.Delay(delay);
            await TapListItem(searchedItem);
            await Task.Delay(delay);

            // 1 unit should be selected
            await Assert(App.Units.Count(b => b.IsSelected), 1, "1 unit should be selected");
            // The tapped row's name must match the only selected unit, which shows that the list
            // tap reached the right unit.
            await Assert(App.Units.First(b => b.IsSelected).UnitName, searchedItem, $"{searchedItem} should be selected");

            // Deselect the unit to cleanup           
            await Task.Delay(delay);
            // A second tap on the same row toggles it back off, so no selection is left behind for
            // the later counts.
            await TapListItem(searchedItem);
            await Task.Delay(delay);

            // Remove search text
            vm.SearchText = "";
            await Task.Delay(delay);

            // Should contain 10 groups
            await Assert(vm.GroupedUnits.Count(), unitGroupCount, $"GroupedUnits should contain {unitGroupCount} groups");


            await Task.Delay(delay);
            // Tapping a group row expands it in place, so the row count becomes 10 + 9 = 19.
            await TapListItem(group1);
            await Task.Delay(delay);

            // Should expand group1
            await Assert(vm.GroupedUnits.Count(), unitGroupCount + group1UnitCount, $"GroupedUnits should contain {unitGroupCount} groups, {group1} should be expanded containing {group1UnitCount} units.");
            // Expanding only shows the child rows and must not select any of them.
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), 0, "0 units should be selected");

            // Collapse everything
            await Task.Delay(delay);
            // Tapping the same group row again collapses it, bringing the count back to 10.
            await TapListItem(group1);
            await Task.Delay(delay);


            // Should collapse all items
            await Assert(vm.GroupedUnits.Count(), unitGroupCount, $"GroupedUnits should contain {unitGroupCount} groups");
            await Assert(App.Units.Count(b => b.IsSelected), 0, "0 units should be selected");

            await Task.Delay(delay);
            // Expanding group0 adds its three units, giving 10 + 3 = 13 rows.
            await TapListItem(group0);
            await Task.Delay(delay);

            // Should expand the first group
            await Assert(vm.GroupedUnits.Count(), unitGroupCount + group0UnitCount, $"GroupedUnits should contain {unitGroupCount} groups, The first group should be expanded containing {group0UnitCount} units.");
            await Assert(App.Units.Count(b => b.IsSelected), 0, "0 units should be selected");

            // Select group0
            await TapRadioButton(group0);
            await Task.Delay(delay);

            // should select all units from group0
            await Assert(App.Units.Count(b => b.IsSelected), group0UnitCount, $"{group0UnitCount} units should be selected");
            // After the radio tap on the group row all three of its units are selected; the
            // selected row count is 3 + 1 = 4 because the group row itself is marked selected too.
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), group0UnitCount + 1, $"1 group and {group0UnitCount + 1} units should be selected");
            // Only selected units get a pin, so three selected units give three pins.
            await Assert(homeView.Map.CustomPins.Count, group0UnitCount, $"Map should contain {group0UnitCount} pins");

            // The two named units differ in IsTag, which the later tag steps depend on.
            await Assert(App.Units.First(b => b.UnitName == unit).IsTag == false, $"{unit} should NOT be a tag");
            await Assert(App.Units.First(b => b.UnitName == tag).IsTag == true, $"{tag} should be a tag");

            // deselect first unit
            await TapRadioButton(unit);
            await Task.Delay(delay);

            // With one unit deselected by its radio button, 3 - 1 = 2 units stay selected; the
            // group row loses its mark because not all of its units are selected, so the selected
            // rows and the pins are also 2.
            int count = group0UnitCount - 1;
            await Assert(App.Units.Count(b => b.IsSelected), count, $"{count} units should be selected");
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), count, $"Group should be deselected and {count} units should be selected");
            await Assert(homeView.Map.CustomPins.Count, count, $"Map should contain {count} pins");


            await Task.Delay(delay);
            // A plain list tap on the deselected unit selects it again; with all three selected
            // the group row is marked again, giving 4 selected rows and 3 pins.
            await TapListItem(unit);
            await Task.Delay(delay);

            // should select all units from group0
            await Assert(App.Units.Count(b => b.IsSelected), group0UnitCount, $"{group0UnitCount} units should be selected");
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), group0UnitCount + 1, $"1 group and {group0UnitCount} units should be selected");
            await Assert(homeView.Map.CustomPins.Count, group0UnitCount, $"Map should contain {group0UnitCount} pins");


            // Deselect Tag from list
            await Task.Delay(delay);
            // A list tap on the selected tag deselects it, leaving 2 selected rows and 2 pins.
            await TapListItem(tag);

            count = group0UnitCount - 1;
            await Task.Delay(delay);
            // deselect units and map
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), count, $"Deselected {tag} and group should be deselected");
            // The row checks expect the group row at index 0, the unit at index 1 and the tag at
            // index 2 of the expanded list.
            await Assert(vm.GroupedUnits[0].IsSelected == false, "group should be deselected");
            await Assert(vm.GroupedUnits[1].IsSelected, $"{vm.GroupedUnits[1]} should be selected");
            await Assert(vm.GroupedUnits[2].IsSelected == false, $"{vm.GroupedUnits[2]} should NOT be selected");
            await Assert(homeView.Map.CustomPins.Count, count, $"Map should contain {count} pins");

            // Toggle FilterUnits panel
            await Task.Delay(delay);

            // The command is run twice so the panel ends open again, and the checks after the
            // second run repeat the starting state checks.
            vm.ToggleFilterUnitsCommand.Execute(null);

            await Assert(vm.IsFilteringUnits == false, "IsFilteringUnits should be false");

            await Task.Delay(delay);
            vm.ToggleFilterUnitsCommand.Execute(null);

            await Task.Delay(delay);
            await Assert(vm.IsFilteringUnits == true, "IsFilteringUnits should be true");
            await Assert(vm.SelectedUnit == null, "SelectedUnit should be null");
            await Assert(vm.IsBusy == false, "IsBusy should be false");
            await Assert(vm.IsEditingSurveillance == false, "IsEditingSurveillance should be false");
            await Assert(vm.IsRefreshing == false, "IsRefreshing should be false");
            await Assert(vm.IsUnitSelected == false, "IsUnitSelected should be false");
        }

        /// <summary>
        /// Sets up the two pins with PrepareMapTest, then taps unit, tag and unit again only 200 ms
        /// apart, whatever delay is given, and expects a unit to be selected after the fast
        /// switching.
        /// </summary>
        public async Task SwitchPinsFastTest(int delay)
        {
            _delay = delay;

            await PrepareMapTest();
            await Task.Delay(delay);

            // Tap PIN
            TapPin(unit);
            // The fixed 200 ms pauses are shorter than the usual delay, so the switches overlap
            // whatever work the previous tap started.
            await Task.Delay(200);

            // Switch pin
            TapPin(tag);
            await Task.Delay(200);

            // and switch back
            TapPin(unit);

            await Task.Delay(200);
            await Assert(vm.IsUnitSelected == true, "IsUnitSelected should be true");
            await Assert(vm.IsUnitSelected == true, "IsUnitSelected should be true");
        }

        /// <summary>
        /// Relies on vm and unit from an earlier PrepareMapTest run. Removes the unit from the
        /// shared collection, pushes that list to the demo client, and expects it to leave both the
        /// list and the map, then restores the data with a null list.
        /// </summary>
        public async Task RemoveItemFromListAndMapTest(int delay)
        {
            _delay = delay;

            await Task.Delay(delay);

            // unit should not be on list or map
            App.Units.Remove(App.Units.First(x => x.UnitName == unit));
            // The unit is removed from App.Units first, so the copy made by ToList already lacks
            // it when the demo client receives it.
            await UpdateUnits(App.Units.ToList());
            // The filter panel must be open for the list taps that follow.
            vm.IsFilteringUnits = true;

            // expand group0
            await Task.Delay(200);
            await TapListItem(group0);

            await Task.Delay(200);
            // With the unit gone, the tag moves up to the first child row, right after the group
            // row at index 0.
            await Assert(vm.GroupedUnits[1].UnitName == tag, "First unitname should be " + tag + " because " + unit + " is removed");
            await Task.Delay(200);
            // The panel is closed again before the pin checks, as PrepareMapTest does before
            // counting pins.
            vm.IsFilteringUnits = false;


            await Assert(vm.CustomPins.Count == 1, "Count should be 1");
            await Assert(vm.CustomPins[0].Name == tag, "Pin name should be " + tag);

            // The test expects both pins back after a refresh with a null list.
            await UpdateUnits(null);
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");
        }

        /// <summary>
        /// Relies on the pins left by PrepareMapTest. The pin image is expected to follow the
        /// unit's ActualState, red at first, green for Green and orange for Orange, while the pin
        /// count stays at 2, so a state change updates the existing pin and adds none.
        /// </summary>
        public async Task UpdatePinColorTest(int delay)
        {
            _delay = delay;
            var customPin = vm.CustomPins.First(x => x.Name == unit);
            // The red image is what the test data is expected to give this unit before any change.
            await Assert(customPin.Image == "red_circle", "Pin.Image should be red_circle, but is " + customPin.Image);

            await Task.Delay(delay);
            // The state is changed on the shared unit object, so the list handed to UpdateUnits
            // carries the new state.
            App.Units.First(x => x.UnitName == unit).ActualState = UnitState.Green;
            await UpdateUnits(App.Units.ToList());
            customPin = vm.CustomPins.First(x => x.Name == unit);
            await Assert(customPin.Image == "green_circle", "Pin.Image should be green_circle, but is " + customPin.Image);
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");

            App.Units.First(x => x.UnitName == unit).ActualState = UnitState.Orange;
            await UpdateUnits(App.Units.ToList());
            customPin = vm.CustomPins.First(x => x.Name == unit);
            await Assert(customPin.Image == "orange_circle", "Pin.Image should be orange_circle, but is " + customPin.Image);
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");

            await Task.Delay(delay);
            // Refreshing with a null list is expected to put the unit back to its original state,
            // so the image returns to red.
            await UpdateUnits(null);
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");
            customPin = vm.CustomPins.First(x => x.Name == unit);
            await Assert(customPin.Image == "red_circle", "Pin.Image should be red_circle, but is " + customPin.Image);
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");

        }

        /// <summary>
        /// Moves the unit's pin by 0.1 in both latitude and longitude through a refresh, then
        /// refreshes with a null list and expects the pin back at its first position.
        /// </summary>
        public async Task UpdatePinLocationTest(int delay)
        {
            _delay = delay;
            // Like UpdatePinColorTest, this relies on the unit and tag pins that PrepareMapTest
            // left on the map, with the units reloaded from the test data.
            var customPin = vm.CustomPins.First(x => x.Name == unit);
            // The starting position is stored so that both the moved position and the restored one
            // can be checked against it.
            var lat = customPin.Position.Latitude;
            var lon = customPin.Position.Longitude;

            await Task.Delay(delay);
            // The position is changed on the shared unit object before the refresh, so the pin has
            // to follow Lat and Lon.
            App.Units.First(x => x.UnitName == unit).Lat = lat + 0.1;
            App.Units.First(x => x.UnitName == unit).Lon = lon + 0.1;
            await UpdateUnits(App.Units.ToList());
            customPin = vm.CustomPins.First(x => x.Name == unit);
            // The check uses exact equality on doubles, so it only passes if the pin holds the
            // very same values the unit was given, with no rounding on the way.
            await Assert(customPin.Position.Latitude == lat + 0.1 && customPin.Position.Longitude == lon + 0.1, $"Pin.Position should be {lat + 0.1}, {lon + 0.1}, but is {customPin.Position.Latitude}, {customPin.Position.Longitude}");
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");

            await Task.Delay(delay);
            await UpdateUnits(null);
            customPin = vm.CustomPins.First(x => x.Name == unit);
            // The original position is expected once the data is reloaded with a null list.
            await Assert(customPin.Position.Latitude == lat && customPin.Position.Longitude == lon, $"Pin.Position should be {lat}, {lon}, but is {customPin.Position.Latitude}, {customPin.Position.Longitude}");
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");
        }

        /// <summary>
        /// Sets up the state the pin tests share: the home view and its view model, cleared
        /// selection and collapsed groups, group0 expanded, unit and tag selected with list taps,
        /// the filter panel closed, and exactly two pins on the map.
        /// </summary>
        async Task PrepareMapTest()
        {
            await GotoTab<HomeView>();

            homeView = (HomeView)App.Instance.ActiveView;
            vm = (HomeViewModel)homeView.BindingContext;

            unit = "Audi 97";
            tag = "Audi 98";

            // In AppMode.Test the demo names are used, so the same steps can find rows in the demo
            // data.
            if (App.AppViewModel.Mode == AppMode.Test)
            {
                unit = "Demo 4G";
                tag = "Demo ER";
            }

            await Task.Delay(_delay);
            vm.SelectedUnit = null;

            await DeselectAllUnits(100);

            await Task.Delay(_delay);
            // DeselectAllUnits collapsed every group, so group0 has to be expanded again before
            // its child rows can be tapped.
            await TapListItem(group0);
            await Task.Delay(_delay);
            await TapListItem(unit);
            await Task.Delay(_delay);
            await TapListItem(tag);
            await Task.Delay(_delay);

            vm.IsFilteringUnits = false;

            // Two pins are expected, one for the unit and one for the tag.
            await Assert(vm.CustomPins.Count == 2, "Count should be 2");
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the remote data service is a DemoClient, so
        /// these tests need the demo service. The list is stored on the client before RefreshUnits
        /// runs, and the pause after the refresh gives the view time to update.
        /// </summary>
        async Task UpdateUnits(List<Unit> updatedUnitsList)
        {
            ((DemoClient)App.DataService.Remote).TestUnits = updatedUnitsList;
            await vm.RefreshUnits();
            await Task.Delay(_delay);

        }

        /// <summary>
        /// Calls the map-click handler with null sender and arguments before the marker handler, as
        /// a tap on the map would come before a tap on a pin. First throws if no pin has that name,
        /// and nothing here catches it.
        /// </summary>
        void TapPin(string name)
        {
            homeView.Map1_MapClicked(null, null);
            vm.Pin_MarkerClicked(vm.CustomPins.First(b => b.Name == name), null);
        }

        /// <summary>
        /// Selects the unit and the tag, taps the unit's pin and checks that away mode shows as on,
        /// checks that edit mode opens for a unit but not for a tag, then selects the unit
        /// directly, opens edit mode and hands over to UpdateSurveillance.
        /// </summary>
        public async Task AwayModeTest(int delay)
        {
            await GotoTab<HomeView>();

            homeView = (HomeView)App.Instance.ActiveView;
            vm = (HomeViewModel)homeView.BindingContext;

            unit = "Audi 97";
            tag = "Audi 98";
            if (App.AppViewModel.Mode == AppMode.Test)
            {
                unit = "Demo 4G";
                tag = "Demo ER";
            }

            // Wait for the SwipeTransitioned animation to finish so the taps aren't rendered out of the view
            await Task.Delay(delay);

            vm.SelectedUnit = null;
            await DeselectAllUnits(100);

            await TapListItem(group0);
            await Task.Delay(delay);

            await TapListItem(unit);
            await Task.Delay(delay);
            await TapListItem(tag);
            await Task.Delay(delay);



            // Toggle FilterUnits panel
            vm.IsFilteringUnits = false;

            // Wait for the SwipeTransitioned animation to finish so the taps aren't rendered out of the view
            await Task.Delay(delay);
            TapPin(unit);

            await Task.Delay(delay);
            // The unit's surveillance flag may be set some time after the pin tap, so the test
            // waits for it before the single-shot checks.
            await WaitUntil(() =>
            {
                return vm.SelectedUnit.IsCloseSurveillanceEnabled == true;
            }, ToString(), $"SelectedUnit.IsCloseSurveillanceEnabled should be true");

            await Assert(vm.IsUnitSelected, "IsUnitSelected should be true");
            await Assert(vm.SelectedUnit != null, "SelectedUnit should NOT be null");
            await Assert(vm.SelectedUnit.UnitName == unit, $"SelectedUnit name should be {unit}");
            await Assert(vm.IsCloseSurveillanceEnabled, "IsCloseSurveillanceEnabled should be true");
            await Assert(vm.IsEditingSurveillance == false, "IsEditingSurveillance should be false");
            await Assert(vm.SelectedUnit.IsTag == false, $"IsTag should be false because {unit} is not a tag");
            // A green button is expected because the test data has away mode on for this unit.
            await Assert(vm.CloseSurveillanceColor == Styles.Green, "CloseSurveillanceColor should be green because Away mode should be enabled (check test data if this is not the case, or turn on away mode withiyt end date and run test again)");


            // Toggle edit mode
            vm.ToggleEditSurveillanceCommand.Execute(null);

            await Task.Delay(delay);
            // Running the toggle-edit command on a unit is expected to switch edit mode on.
            await Assert(vm.IsEditingSurveillance, "IsEditingSurveillance should be true");

            await Task.Delay(delay);
            await Assert(vm.IsEditingSurveillance, "IsEditingSurveillance should be true");
            await Assert(vm.IsCloseSurveillanceEnabled, "IsCloseSurveillanceEnabled should be true");

            await Task.Delay(delay);

            // Tapping the tag's pin is expected to leave edit mode and show close surveillance as
            // off.
            TapPin(tag);
            await Task.Delay(delay);
            await Assert(vm.IsUnitSelected, "IsUnitSelected should be true");
            await Assert(vm.SelectedUnit != null, "SelectedUnit should NOT be null");
            await Assert(vm.SelectedUnit.UnitName == tag, $"SelectedUnit name should be {tag}");
            await WaitUntil(() =>
            {
                return vm.SelectedUnit.IsCloseSurveillanceEnabled == false;
            }, ToString(), $"SelectedUnit.IsCloseSurveillanceEnabled should be false");
            await WaitUntil(() =>
            {
                return vm.IsCloseSurveillanceEnabled == false;
            }, ToString(), $"IsCloseSurveillanceEnabled should be false");
            await Assert(vm.IsEditingSurveillance == false, "IsEditingSurveillance should be false");
            await Assert(vm.SelectedUnit.IsTag, $"IsTag should be true, because {tag} is a tag");
            await Assert(vm.CloseSurveillanceColor != Styles.Green, $"CloseSurveillanceColor should NOT be green");

            // Also test edit mode for Tag
            vm.ToggleEditSurveillanceCommand.Execute(null);

            await Task.Delay(delay);
            // The same toggle-edit command has no effect on a tag, so edit mode stays off.
            await Assert(vm.IsEditingSurveillance == false, "IsEditingSurveillance should be false because this is a Tag");


            // Select pin and enable edit mode

            await Task.Delay(delay);
            // The map-click handler clears the pin selection, and the unit is then selected by
            // setting SelectedUnit instead of through a pin tap.
            homeView.Map1_MapClicked(null, null);
            await Task.Delay(delay);
            vm.SelectedUnit = App.Units.First(b => b.UnitName == unit);

            await Task.Delay(delay);
            vm.ToggleEditSurveillanceCommand.Execute(null);

            await Task.Delay(delay);
            await WaitUntil(() =>
            {
                return vm.IsEditingSurveillance == true;
            }, ToString(), $"IsEditingSurveillance should be true");
            await WaitUntil(() =>
            {
                return vm.IsCloseSurveillanceEnabled == true;
            }, ToString(), $"IsCloseSurveillanceEnabled should be true");


            await WaitUntil(() =>
            {
                return vm.SelectedUnit.IsCloseSurveillanceEnabled == true;
            }, ToString(), $"SelectedUnit.IsCloseSurveillanceEnabled should be true");

            await WaitUntil(() =>
            {
                return vm.IsCloseSurveillanceEnabled == true;
            }, ToString(), $"IsCloseSurveillanceEnabled should be true");


            // The view model is passed in edit mode with the unit selected and no end date, which
            // is what UpdateSurveillance checks first.
            await UpdateSurveillance(vm, delay);

        }

        /// <summary>
        /// The vm parameter hides the field of the same name, and the caller passes that same
        /// object. Runs a fixed order of saves: end date switched on with no date, then a future
        /// date, then the end date switched off, then surveillance off, then on again, checking the
        /// alert text, EndedOn and the button color after each.
        /// </summary>
        private async Task UpdateSurveillance(HomeViewModel vm, int delay)
        {
            string date;


            await Assert(vm.HasEnhancedSurveillanceEndDate == false, "HasEnhancedSurveillanceEndDate should be false");
            // The unit needs a UnitCode before any surveillance save is tried.
            await Assert(!string.IsNullOrEmpty(vm.SelectedUnit.EnhancedSurveillance.UnitCode), "UnitCode should NOT be null");

            var endedOn = vm.SelectedUnit.EnhancedSurveillance.EndedOn;
            await Assert(endedOn == null, $"EndedOn should be null");

            await Task.Delay(delay);
            // Switching the end-date option on by itself is expected to leave EndedOn unset.
            vm.HasEnhancedSurveillanceEndDate = true;
            endedOn = vm.SelectedUnit.EnhancedSurveillance.EndedOn;

            // Away mode should not be enabled since no date is selected
            await Assert(endedOn == null, $"EndedOn should be null but is {vm.SelectedUnit.EnhancedSurveillance.EndedOn}");

            await Task.Delay(delay);

            // should fail                
            vm.SaveEnhancedSurveillanceCommand.Execute(null);
            // Saving with the option on but no date picked is expected to put InvalidDate into
            // App.TestAlert.
            await WaitUntil(() =>
            {
                return App.TestAlert == AppResources.InvalidDate;
            }, ToString(), $"{AppResources.SaveFailed} message should be displayed when saving surveillance with date in the past");



            // should be fixed now
            await Task.Delay(delay);
            // Picking a date and time 30 minutes ahead makes the end date lie in the future, so
            // the save must not raise InvalidDate, also when that is past midnight.
            vm.CloseSurveillanceUntilDate = DateTime.Now.AddMinutes(30);
            // Date and time are set from two calls to DateTime.Now, so they can differ by the time
            // between the calls.
            vm.CloseSurveillanceUntilTime = DateTime.Now.AddMinutes(30).TimeOfDay;
            await Task.Delay(delay);
            vm.SaveEnhancedSurveillanceCommand.Execute(null);

            // The condition given here must not become true, with 500 passed along as well, so a
            // save with a future end date must not raise InvalidDate.
            await WaitWhileConditionDoesNOTHappen(() =>
            {
                return App.TestAlert == AppResources.InvalidDate;
            }, 500, ToString(), $"{AppResources.SaveFailed} message should be displayed when saving surveillance with date in the past");

            // Turns a missing end date into "null" for the message only.
            date = vm.SelectedUnit.EnhancedSurveillance.EndedOn != null ? vm.SelectedUnit.EnhancedSurveillance.EndedOn.ToString() : "null";
            // away mode should be enabled with endate
            await Assert(vm.SelectedUnit.EnhancedSurveillance.EndedOn == vm.CloseSurveillanceUntilDate, $"EndedOn should be {vm.CloseSurveillanceUntilDate} but is {date}");

            await Task.Delay(delay);
            // Switching the end date off and saving is expected to raise no InvalidDate and to
            // clear EndedOn.
            vm.HasEnhancedSurveillanceEndDate = false;

            // should fail because time is in the past and date was not reset
            await Task.Delay(delay);
            vm.SaveEnhancedSurveillanceCommand.Execute(null);
            await WaitWhileConditionDoesNOTHappen(() =>
            {
                return App.TestAlert == AppResources.InvalidDate;
            }, 500, ToString(), $"{AppResources.SaveFailed} message should be displayed when saving surveillance with date in the past");

            // away mode should be disabled because no end date
            await Assert(vm.SelectedUnit.EnhancedSurveillance.EndedOn == null, $"EndedOn should be null but is {vm.SelectedUnit.EnhancedSurveillance.EndedOn}");

            // toggle away mode while no end date is active
            await Task.Delay(delay);
            // Turning surveillance off and saving is expected to take the green color off the
            // button.
            vm.IsCloseSurveillanceEnabled = false;

            await Task.Delay(delay);

            vm.SaveEnhancedSurveillanceCommand.Execute(null);
            await Assert(vm.CloseSurveillanceColor != Styles.Green, "Away mode button should NOT be green after saving");

            // should be able to enable because it was saved with enddatein the past
            await Task.Delay(delay);
            // Turning surveillance back on is expected to leave the end-date option off.
            vm.IsCloseSurveillanceEnabled = true;

            await Task.Delay(delay);
            // end date should be disabled after saving with enddate in the past
            await Assert(vm.HasEnhancedSurveillanceEndDate == false, $"EndDate should remain disabled after enabling surveillance with no enddate or enddatein the past");

            vm.SaveEnhancedSurveillanceCommand.Execute(null);


            // Saving with surveillance on and no end date is expected to turn the button green
            // again.
            await Assert(vm.CloseSurveillanceColor == Styles.Green, "Away mode button should be green after saving");
        }

        /// <summary>
        /// Stands in for a tap on a list row by setting SelectedFilterUnit. As Run shows, this
        /// selects an unselected unit, deselects a selected one, and expands or collapses a group
        /// row. Any exception, including First finding no row with the name, is reported through
        /// ShowTestError and not passed on.
        /// </summary>
        private async Task TapListItem(string itemName)
        {
            try
            {
                // String.Equals here compares ordinally, so the name must match exactly, case
                // included.
                vm.SelectedFilterUnit = vm.GroupedUnits.First(b => b.UnitName.Equals(itemName));


            }
            catch (Exception)
            {
                await ShowTestError($"{itemName} not found", "TapListItem");
            }
        }

        /// <summary>
        /// Stands in for a radio-button tap by running ToggleSelectUnitCommand with the matching
        /// row; on a group row this selects all of its units, as Run checks. A missing row is
        /// reported through ShowTestError.
        /// </summary>
        private async Task TapRadioButton(string itemName)
        {
            try
            {
                vm.ToggleSelectUnitCommand.Execute(vm.GroupedUnits.First(b => b.UnitName == itemName));
            }
            catch (Exception)
            {
                await ShowTestError($"{itemName} not found.", "TapRadioButton");
            }
        }

        async Task DeselectAllUnits(int delay = 100)
        {
            // The filter panel is opened first so the list taps below act on the list.
            vm.IsFilteringUnits = true;

            // ToList takes a snapshot before the taps change IsSelected, so the loop does not walk
            // a query whose results shift under it. Each selected unit is tapped once to deselect
            // it, with the given pause between taps.
            foreach (var item in App.Units.Where(b => b.IsSelected && b.IsGroup == false).ToList())
            {
                vm.SelectedFilterUnit = item;
                await Task.Delay(delay);
            }

            // Every group that is still expanded is collapsed, without a pause, so the next test
            // starts from collapsed group rows.
            foreach (var item in vm.GroupedUnits.Where(b => b.IsGroup && b.IsExpanded).ToList())
            {
                vm.ToggleExpandUnits(item);
            }
        }
    }
}
