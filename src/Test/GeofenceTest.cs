/*
 * Runs a scripted UI test of the geofence screens by driving their view models directly and
 * checking each result with assertions. Run calls the steps in a fixed order, and each step
 * assumes the screen state the previous one left behind: the list view, a details page, edit mode,
 * or the units overlay. The fields listVm, detailsPage and detailsVm are shared across all steps.
 * Most steps catch TestFailedException, close any open details page unless the failure is marked
 * Stop, and rethrow it. The data changes made by the save and create steps are undone later in the
 * same run, so a run ends with the same 54 geofences it started with.
 */
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Services;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using ContextMenu;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class GeofenceTest : BaseTest
    {
        /// <summary>
        /// Set by the first SelectGeofence call and kept afterwards; UpdatePosition moves this
        /// page's map.
        /// </summary>
        GeofenceDetailsPage detailsPage;
        /// <summary>
        /// Cached once by SelectGeofence and replaced only by CreateNewGeofence, so later steps act
        /// on whichever details view model was last assigned, even after the page has been closed
        /// and reopened.
        /// </summary>
        GeofenceDetailsViewModel detailsVm;
        GeofenceListViewModel listVm;
        int _delay;
        /// <summary>
        /// The exact number of geofences the list must hold before any filtering and after the new
        /// geofence is deleted; the created geofence is expected at this index.
        /// </summary>
        private const int GeoFenceCount = 54;
        private const string newGeofenceName = "TEST1";
        public GeofenceTest(string testName, TestType testType) : base(testName, testType)
        {
        }

        /// <summary>
        /// The delay, in milliseconds, is stored for every step's pauses. The order of calls
        /// matters: the radius step sets 2000, which UpdatePosition uses to size the map region;
        /// AddAndRemoveUnits changes are closed without saving, so AddRemoveAndSaveUnits expects
        /// the original 4 units again; DeleteNewGeofence expects the geofence that
        /// CreateNewGeofence appended.
        /// </summary>
        public async Task Run(int delay)
        {
            _delay = delay;

            await GotoTab<GeofenceListView>();

            listVm = (GeofenceListViewModel)App.Instance.ActiveView.BindingContext;

            await FilterGeofence();

            await SelectGeofence(0);

            await UpdateGeofenceRadius();

            await UpdatePosition();

            await AddAndRemoveUnits();

            await CloseDetailsPage();

            await AddRemoveAndSaveUnits();

            await CloseDetailsPage();

            await CreateNewGeofence();

            await DeleteNewGeofence();

            await SelectGeofence(0);

            await CloseDetailsPage();
        }

        /// <summary>
        /// Opens the list, caches its view model and selects the first geofence, then returns with
        /// the details page still open.
        /// </summary>
        public async Task PrepareReproHomeTopRowHeightIssue(int delay)
        {
            _delay = delay;

            await GotoTab<GeofenceListView>();

            listVm = (GeofenceListViewModel)App.Instance.ActiveView.BindingContext;

            await SelectGeofence(0);
        }

        /// <summary>
        /// Selects the geofence at the given index and waits for its details page. The page and
        /// view model are captured only when they are still null, and the step fails if the page
        /// opens already in location-update mode.
        /// </summary>
        async Task SelectGeofence(int geofenceIndex)
        {
            try
            {
                await Task.Delay(_delay);
                // Waits until the list holds the index. The lookup reads Geofences, not
                // FilteredGeofences.
                await WaitUntil(() => listVm?.FilteredGeofences?.Count > geofenceIndex,
                    ToString() + ".FilterGeofence",
                    $"listVm.FilteredGeofences.Count > {geofenceIndex}",
                    5000);

                // The same geofence is selected twice, 10 ms apart, before the wait for the
                // details page starts.
                listVm.SetSelectedGeofence(listVm.Geofences[geofenceIndex]);

                await Task.Delay(10);

                listVm.SetSelectedGeofence(listVm.Geofences[geofenceIndex]);

                await WaitForPage<GeofenceDetailsPage>();

                if (detailsPage == null)
                {
                    detailsPage = (GeofenceDetailsPage)ActivePage;
                }

                if (detailsVm == null)
                {
                    detailsVm = (GeofenceDetailsViewModel)detailsPage.BindingContext;
                }

                await Assert(!detailsVm.IsUpdatingLocation, "IsUpdatingLocation should be false");
            }
            catch (TestFailedException t)
            {
                // A Stop failure leaves the screen as it is; any other failure first returns to
                // the list, so no details page stays open after the error.
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Closes the details page through its own command and then requires the list view to be
        /// active with adding enabled again.
        /// </summary>
        async Task CloseDetailsPage()
        {
            try
            {
                await Task.Delay(_delay);

                detailsVm.ClosePageCommand.Execute(null);

                await Task.Delay(_delay);

                await WaitForView<GeofenceListView>();

                await Assert(listVm.CanAddGeofence, "listVm.CanAddGeofence should be true");
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Checks the search filter against a fully loaded list: the list must reach 54 entries,
        /// the text "23" must narrow it to exactly one, and clearing the text must bring back all
        /// 54.
        /// </summary>
        async Task FilterGeofence()
        {
            try
            {
                await WaitForView<GeofenceListView>();

                // wait for all geofences to be loaded
                await WaitUntil(() => listVm?.FilteredGeofences?.Count == GeoFenceCount,
                    ToString() + ".FilterGeofence",
                    $"listVm.FilteredGeofences.Count == {GeoFenceCount}",
                    5000);

                // search text 23 should return 1 geofence
                listVm.SearchText = "23";

                // A shorter 3000 ms timeout is used here because the data is already loaded; only
                // the filter has to rerun.
                await WaitUntil(() => listVm?.FilteredGeofences?.Count == 1,
                    ToString() + ".FilterGeofence",
                    $"Filter: listVm.FilteredGeofences.Count == 1",
                    3000);

                await Task.Delay(_delay);

                listVm.SearchText = string.Empty;

                await WaitUntil(() => listVm?.FilteredGeofences?.Count == GeoFenceCount,
                    ToString() + ".FilterGeofence",
                    $"Reset filter: listVm.FilteredGeofences.Count == {GeoFenceCount}",
                    3000);
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Requires the details page, switches it to edit mode and picks radius index 4, which must
        /// set the geofence radius to 2000.
        /// </summary>
        async Task UpdateGeofenceRadius()
        {
            try
            {
                await WaitForPage<GeofenceDetailsPage>();

                await StartEditingGeofence();

                await Task.Delay(_delay);

                detailsVm.RadiusIndex = 4;

                await Assert(detailsVm.SelectedGeofence.Radius, 2000, "Radius should be 2000");
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Fails when the page is already editing, so it must be called once for each newly opened
        /// details page and never twice without a save or close in between.
        /// </summary>
        async Task StartEditingGeofence()
        {
            await Assert(!detailsVm.IsEditing, "IsEditing should be false");

            detailsVm.EditCommand.Execute(null);

            await Task.Delay(_delay);

            await Assert(detailsVm.IsEditing, "IsEditing should be true");
            await Assert(detailsVm.CanEditDetails, "CanEditDetails should be true");
        }

        /// <summary>
        /// Starts with the 4 units assigned to the first geofence. Setting SelectedGeofenceUnit to
        /// the entry at index 1 expands the second group, which gives 10 group rows plus 9 unit
        /// rows, or 19 entries. Index 2 is then the first unit of that group and index 1 is the
        /// group header.
        /// </summary>
        async Task AddAndRemoveUnits()
        {
            try
            {
                await OpenSelectUnitsOverlay(4);

                await Task.Delay(_delay);

                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[1];

                await Task.Delay(_delay);

                await Assert(detailsVm.GroupedUnits.Count(), 19,
                    "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");

                // Toggling that first unit removes it, so 4 becomes 3 notifications and 3 selected
                // rows.
                detailsVm.ToggleSelectUnitCommand.Execute(detailsVm.GroupedUnits[2]);

                await Task.Delay(_delay);

                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 3,
                    "Deselected first unit, " + detailsVm.SelectedGeofence.Name + " should have 3 unitIds");

                await Assert(detailsVm.GroupedUnits.Count(b => b.IsSelected), 3,
                    "Deselected first unit, GroupedUnits should have 3 selected untits");

                await Task.Delay(_delay);

                // Setting the selected unit to the same row adds it back, so the count returns to
                // 4.
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[2];

                await Task.Delay(_delay);

                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 4,
                    "4 units should be selected");

                await Task.Delay(_delay);

                // Toggling the group header selects all 9 units in the group; toggling it again on
                // the next step clears them to 0.
                detailsVm.ToggleSelectUnitCommand.Execute(detailsVm.GroupedUnits[1]);

                await Task.Delay(_delay);

                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 9,
                    "Selected group, " + detailsVm.SelectedGeofence.Name + " should have 9 unitIds");

                await Task.Delay(_delay);

                detailsVm.ToggleSelectUnitCommand.Execute(detailsVm.GroupedUnits[1]);

                await Task.Delay(_delay);

                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 0,
                    "Deselected group, " + detailsVm.SelectedGeofence.Name + " should have 0 unitIds");

                // Selecting the four unit rows at indexes 2 to 5 one after another gives 4
                // notifications again. The page is then closed without SaveCommand, and the next
                // step expects the original 4 units.
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[2];
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[3];
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[4];
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[5];

                await Task.Delay(_delay);

                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 4,
                    detailsVm.SelectedGeofence.Name + " should have 4 unitIds");

                // The same command that opened the units overlay closes it here.
                detailsVm.ToggleSelectUnitsCommand.Execute(null);

                await Task.Delay(_delay);

                await Assert(!detailsVm.IsSelectingUnits, "IsSelectingUnits should be false");
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Checks that unit changes are persisted by a save. It removes one of the 4 units, saves,
        /// reopens the page and expects 3. It then adds the unit back and saves, so the geofence
        /// ends with its original 4 units. Unlike the other steps, it has no catch block.
        /// </summary>
        async Task AddRemoveAndSaveUnits()
        {
            await SelectGeofence(0);

            await StartEditingGeofence();

            await OpenSelectUnitsOverlay(4);

            // deselect first unit
            detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[1];

            await Task.Delay(_delay);

            await Assert(detailsVm.GroupedUnits.Count(), 19,
                    "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");

            detailsVm.ToggleSelectUnitCommand.Execute(detailsVm.GroupedUnits[2]);

            await Task.Delay(_delay);

            await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 3,
                "Deselected first unit, " + detailsVm.SelectedGeofence.Name + " should have 3 unitIds");

            await Assert(detailsVm.GroupedUnits.Count(b => b.IsSelected), 3,
                "Deselected first unit, GroupedUnits should have 3 selected untits");

            detailsVm.SaveCommand.Execute(null);

            // Waits for the save to leave edit mode before closing the page; StartEditingGeofence
            // on the reopened page would fail if editing were still active.
            await WaitUntil(() => !detailsVm.IsEditing, ToString(), "IsEditing should be false", 5000, true);

            // After reopening, the cached detailsVm is reused rather than the view model of the
            // new page.
            CloseDetails();

            await WaitForView<GeofenceListView>();

            await SelectGeofence(0);

            await StartEditingGeofence();

            await OpenSelectUnitsOverlay(3);

            // select first unit
            detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[1];

            await Task.Delay(_delay);

            await Assert(detailsVm.GroupedUnits.Count(), 19,
                    "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");

            detailsVm.ToggleSelectUnitCommand.Execute(detailsVm.GroupedUnits[2]);

            await Task.Delay(_delay);

            await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 4,
                "Selected first unit, " + detailsVm.SelectedGeofence.Name + " should have 4 unitIds");

            await Assert(detailsVm.GroupedUnits.Count(b => b.IsSelected), 4,
                "Selected first unit, GroupedUnits should have 4 selected untits");

            detailsVm.SaveCommand.Execute(null);

            await WaitUntil(() => !detailsVm.IsEditing, ToString(), "IsEditing should be false", 5000, true);
        }

        /// <summary>
        /// Opens the units overlay and checks the expected selection in two places: the geofence's
        /// notifications and the selected flags on the global units list. The grouped list must
        /// then collapse to 10 groups, and the global list must hold 100 units.
        /// </summary>
        async Task OpenSelectUnitsOverlay(int expectedSelectedUnits)
        {
            await Task.Delay(_delay);

            detailsVm.ToggleSelectUnitsCommand.Execute(null);

            await Task.Delay(_delay);

            await Assert(detailsVm.IsSelectingUnits,
                "IsSelectingUnits should be true and units list should be visible");

            // A geofence with no units is expected to have a null notification list rather than an
            // empty one, so zero is checked with a null test.
            if (expectedSelectedUnits == 0)
            {
                await Assert(detailsVm.SelectedGeofence.EventNotifications == null,
                    $"{detailsVm.SelectedGeofence.Name} should have {expectedSelectedUnits} selected units");
            }
            else
            {
                // The null-conditional operator makes a null list compare unequal to any positive
                // count, so the assertion fails instead of throwing.
                await Assert(detailsVm.SelectedGeofence.EventNotifications?.Count() == expectedSelectedUnits,
                    $"{detailsVm.SelectedGeofence.Name} should have {expectedSelectedUnits} selected units");
            }

            await Assert(App.Units.Count(b => b.IsSelected), expectedSelectedUnits,
                $"Units should have {expectedSelectedUnits} selected untits");

            await WaitUntil(() => detailsVm.GroupedUnits?.Count() == 10,
               ToString(), "vm.GroupedUnits?.Count should be 10",
               5000);

            await Assert(App.Units.Count(), 100,
               "Units should contain 100 items");
        }

        /// <summary>
        /// Turns on location-update mode, pans the map, turns the mode off and expects the geofence
        /// position to follow the map centre.
        /// </summary>
        async Task UpdatePosition()
        {
            try
            {
                await WaitForPage<GeofenceDetailsPage>();

                await Task.Delay(_delay);

                detailsVm.ToggleUpdateLocationCommand.Execute(null);

                await Assert(detailsVm.IsUpdatingLocation, "IsUpdatingLocation should be true");

                await Task.Delay(_delay);

                // The region is centred at latitude 52, longitude 5 and spans twice the radius.
                // With the 2000 radius set earlier, that is 4000 m.
                detailsPage.Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(52, 5),
                    Xamarin.Forms.Maps.Distance.FromMeters(detailsVm.SelectedGeofence.Radius * 2)));

                // Gives the map a fixed 1500 ms to finish changing region before location-update
                // mode is turned off, independent of the configured delay.
                await Task.Delay(1500); // wait for region to change

                detailsVm.ToggleUpdateLocationCommand.Execute(null);

                await Task.Delay(_delay);

                await Assert(!detailsVm.IsUpdatingLocation, "IsUpdatingLocation should be false");

                // Convert.ToInt32 rounds to the nearest whole number, so any latitude from 51.5 up
                // to 52.5 passes as 52; for example, 51.98 becomes 52.
                await Assert(Convert.ToInt32(detailsVm.SelectedGeofence.Position.Latitude), 52, "Lat incorrect");

                await Assert(Convert.ToInt32(detailsVm.SelectedGeofence.Position.Longitude), 5, "Lon incorrect");
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Used by every failure handler; it does nothing when the list or another page is active,
        /// so it can be called at any point.
        /// </summary>
        void CloseDetails()
        {
            if (App.Instance.ActivePage is GeofenceDetailsPage)
            {
                detailsVm.ClosePageCommand.Execute(null);
            }
        }

        /// <summary>
        /// Creates a geofence from an empty form and checks each validation step along the way: the
        /// form must open read-only with Id 0 and no notifications. It is closed and opened again,
        /// then filled in field by field until CanSave becomes true, saved, and found appended at
        /// the end of the list.
        /// </summary>
        async Task CreateNewGeofence()
        {
            try
            {
                await WaitForView<GeofenceListView>();

                await Task.Delay(_delay);

                listVm.AddGeofenceCommand.Execute(null);

                await WaitForPage<GeofenceDetailsPage>();

                var newGeofencePage = (GeofenceDetailsPage)ActivePage;   

                // The view model of the new page replaces the cached one. It is not replaced again
                // after the page is reopened below, so the later assertions read this instance.
                detailsVm = (GeofenceDetailsViewModel)newGeofencePage.BindingContext;

                await Task.Delay(_delay);

                await Assert(!detailsVm.CanEditDetails, "CanEdit should be false");
                await Assert(detailsVm.SelectedGeofence.Id == 0, "Id should be 0");
                await Assert(detailsVm.SelectedGeofence.EventNotifications == null, "Id should be null");

                await Task.Delay(_delay);

                detailsVm.ClosePageCommand.Execute(null);

                await WaitForView<GeofenceListView>();

                await Task.Delay(_delay);

                listVm.AddGeofenceCommand.Execute(null);

                await WaitForPage<GeofenceDetailsPage>();

                await Assert(!detailsVm.CanEditDetails, "CanEdit should be false");

                await Task.Delay(_delay);

                // Turning on location-update mode is what makes the details editable on a new
                // geofence; before this, CanEditDetails is false.
                detailsVm.ToggleUpdateLocationCommand.Execute(null);

                await Task.Delay(_delay);

                await Assert(!detailsVm.CanSave, "CanSave should be false");
                await Assert(detailsVm.CanEditDetails, "CanEdit should be true");
                await Assert(!detailsVm.IsGeofenceIn, "IsGeofenceIn should be false");
                await Assert(!detailsVm.IsGeofenceOut, "IsGeofenceOut should be false");
                await Assert(!detailsVm.EnabledOutsideWorkHours, "EnabledOutsideWorkHours should be false");
                await Assert(detailsVm.GeofenceNameValidationColor == Styles.Red, "GeofenceNameValidationColor should be red");
                await Assert(detailsVm.UnitsValidationColor == Styles.Red, "UnitsValidationColor should be red");
                await Assert(detailsVm.GeofenceInOutValidationColor == Styles.Red, "GeofenceInOutValidationColor should be red");
                await Assert(!detailsVm.IsGeofenceInOutValid, "IsGeofenceInOutValid should be false");

                await Task.Delay(_delay);

                // A name alone clears the name validation colour, but saving stays disabled
                // because units and the in/out choice are still missing.
                detailsVm.GeofenceName = newGeofenceName;

                await Task.Delay(_delay);

                await Assert(detailsVm.GeofenceNameValidationColor != Styles.Red, "GeofenceNameValidationColor should not be red");
                await Assert(!detailsVm.CanSave, "CanSave should be false");

                await Task.Delay(_delay);

                // Zero selected units is expected here, which takes the null-list branch of
                // OpenSelectUnitsOverlay.
                await OpenSelectUnitsOverlay(0);

                await Task.Delay(_delay);

                // The entry at index 0 expands the first group, which makes index 1 that group's
                // first unit. Selecting it creates exactly one notification with an empty event
                // code.
                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[0];

                await Task.Delay(_delay);

                detailsVm.SelectedGeofenceUnit = detailsVm.GroupedUnits[1];

                await Task.Delay(_delay);

                detailsVm.ToggleSelectUnitsCommand.Execute(null);

                await Task.Delay(_delay);

                await Assert(detailsVm.CanEditDetails, "CanEdit should be true");
                await Assert(detailsVm.SelectedGeofence.EventNotifications.Count(), 1, "There should be 1 eventnotification");
                await Assert(detailsVm.UnitsValidationColor != Styles.Red, "UnitsValidationColor should NOT be red");
                await Assert(!detailsVm.CanSave, "CanSave should be false");
                await Assert(detailsVm.SelectedGeofence.EventNotifications.First().EventCode == string.Empty, "EventCode should be empty");

                await Task.Delay(_delay);

                // The event code is built from the flags: entering sets it to "GI", and then
                // enabling outside work hours extends it to "GIBW". Only after both is CanSave
                // expected to be true.
                detailsVm.IsGeofenceIn = true;

                await Assert(detailsVm.SelectedGeofence.EventNotifications.First().EventCode == "GI", "EventCode should be GI");
                await Assert(detailsVm.GeofenceInOutValidationColor != Styles.Red, "GeofenceInOutValidationColor should NOT be red");

                await Task.Delay(_delay);

                detailsVm.EnabledOutsideWorkHours = true;

                await Assert(detailsVm.SelectedGeofence.EventNotifications.First().EventCode == "GIBW", "EventCode should be GIBW");

                await Assert(detailsVm.CanSave, "CanSave should be true");

                await Task.Delay(_delay);

                // Saving is expected to leave editing at once, since CanEditDetails is checked
                // without waiting.
                detailsVm.SaveCommand.Execute(null);

                await Assert(!detailsVm.CanEditDetails, "CanEdit should be false");

                await CloseDetailsPage();

                // The list must grow from 54 to 55, and the new geofence must be the last entry at
                // zero-based index 54.
                await WaitUntil(() => listVm?.FilteredGeofences?.Count == GeoFenceCount + 1,
                    ToString() + ".CreateNewGeofence",
                    $"There should be {GeoFenceCount + 1} geofences",
                    5000);

                var lastGeofenceName = listVm?.FilteredGeofences[GeoFenceCount].Name;

                await Assert(lastGeofenceName == newGeofenceName, "The last geofence name should be TEST1. actual: " + lastGeofenceName);
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }

        /// <summary>
        /// Removes the geofence that CreateNewGeofence appended. It is found at index 54, its name
        /// is checked against the test name, and it is deleted through the list command. The list
        /// must then return to 54 entries, which is the count the next run expects at its start.
        /// </summary>
        async Task DeleteNewGeofence()
        {
            try
            {
                await Task.Delay(_delay);

                var newGeofence = listVm?.FilteredGeofences[GeoFenceCount];

                await Assert(newGeofence.Name == newGeofenceName,
                    "The last geofence name should be TEST1. actual: " + newGeofence.Name);

                listVm.DeleteGeofenceCommand.Execute(newGeofence);

                await WaitUntil(() => listVm?.FilteredGeofences?.Count == GeoFenceCount,
                    ToString() + ".CreateNewGeofence",
                    $"There should be {GeoFenceCount} geofences",
                    5000);
            }
            catch (TestFailedException t)
            {
                if (!t.Stop)
                    CloseDetails();
                throw t;
            }
        }
    }
}
