/*
 * Drives the Geofences tab and the details page through their view models in Demo mode. Each step
 * runs on the UI thread through Ui.Run, Ui.Get and Ui.Execute, and AppSession.WaitUntil polls
 * because loads, saves and deletes finish asynchronously. Most tests log in, open the tab and wait
 * for the three demo geofences. Results are checked both in the list and, through
 * JobSteps.DemoServer, in the demo client's stored geofences. WaitForDetails and SelectUnit are
 * the steps the tests share.
 */
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Forms.Maps;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 12: the Geofences tab and a geofence's details page, in Demo mode.
    /// </summary>
    public class GeofencesJobTests
    {
        [Fact]
        public void Geofences_SearchAddOneWithAUnitSaveAndDeleteIt()
        {
            var app = Ui.LoginDemo();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;
            // The list is null while loading, so the condition stays false until all three
            // geofences are in.
            AppSession.WaitUntil(() => list.FilteredGeofences?.Count == 3);
            // The lowercase search matches exactly one geofence, Geofence 2.
            Ui.Run(() => list.SearchText = "culemborg");
            Assert.Equal("Geofence 2", Ui.Get(() => list.FilteredGeofences.Single().Name));
            // Clearing the search brings the full list back before the add.
            Ui.Run(() => list.SearchText = "");

            Ui.Execute(list.AddGeofenceCommand);
            var page = WaitForDetails(app);
            var details = page.ViewModel;
            // A new geofence starts where the phone is, with the map picking its place.
            AppSession.WaitUntil(() => details.IsUpdatingLocation && details.SelectedGeofence.Lat == 52.09 && details.SelectedGeofence.Lon == 5.12);
            // Turning location updates off fixes the place so the map no longer moves it.
            Ui.Execute(details.ToggleUpdateLocationCommand);
            Ui.Run(() =>
            {
                details.GeofenceName = "Depot";
                // Index 4 gives a radius of 2000, asserted after the save.
                details.RadiusIndex = 4;
                // In plus outside work hours gives Code0 the event code asserted below.
                details.IsGeofenceIn = true;
                details.EnabledOutsideWorkHours = true;
            });
            // Audi 0 is the unit with code Code0.
            SelectUnit(details, "Group1", "Audi 0");
            Assert.True(Ui.Get(() => details.CanSave));
            Assert.Equal("GIBW", Ui.Get(() => details.SelectedGeofence.EventNotifications.Single(n => n.UnitCode == "Code0").EventCode));

            Ui.Execute(details.SaveCommand);

            // The save is done when editing has ended and the list holds four geofences.
            AppSession.WaitUntil(() => !details.IsEditing && list.FilteredGeofences?.Count == 4);
            var saved = Ui.Get(() => list.FilteredGeofences.Single(g => g.Name == "Depot"));
            Assert.Equal(2000, saved.Radius);
            // The demo server fills in the address from the name.
            Assert.Equal("Updated Address Depot", saved.Address);
            // The page is closed first so the delete runs from the tab.
            Ui.Execute(details.ClosePageCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            // The delete command takes the geofence as its parameter.
            Ui.Execute(list.DeleteGeofenceCommand, saved);
            AppSession.WaitUntil(() => list.FilteredGeofences.Count == 3);
            // Result blocks on the demo client; the wait ends once the server no longer holds
            // Depot.
            AppSession.WaitUntil(() => JobSteps.DemoServer.GetGeofences().Result.All(g => g.Name != "Depot"));
            // A refresh reloads from the server, which shows the delete is lasting and not just a
            // change to the list.
            Ui.Execute(list.PullToRefreshCommand);
            AppSession.WaitUntil(() => !list.IsRefreshing && list.FilteredGeofences?.Count == 3);
            Assert.DoesNotContain("Depot", Ui.Get(() => list.FilteredGeofences.Select(g => g.Name).ToList()));
        }

        [Fact]
        public void EditGeofence_NameInOutMoveByTheMapAndDropAUnit_IsSaved()
        {
            var app = Ui.LoginDemo();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;
            AppSession.WaitUntil(() => list.FilteredGeofences?.Count == 3);
            // Selecting a geofence in the list opens its details page.
            Ui.Run(() => list.SetSelectedGeofence(list.FilteredGeofences.First(g => g.Name == "Geofence 1")));
            var page = WaitForDetails(app);
            var details = page.ViewModel;

            Ui.Execute(details.EditCommand);
            // Geofence 1 starts as In only. Setting Out as well makes every notification's code
            // GO, asserted after the save.
            Assert.True(Ui.Get(() => details.IsGeofenceIn && !details.IsGeofenceOut));
            Ui.Run(() =>
            {
                details.GeofenceName = "Kantoor";
                details.IsGeofenceOut = true;
            });
            // Map picking is turned on, the map is centred on 52.2, 5.3, and picking is turned off
            // so that centre becomes the geofence's place.
            Ui.Execute(details.ToggleUpdateLocationCommand);
            Ui.Run(() => page.Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(52.2, 5.3), Distance.FromMeters(1000))));
            Ui.Execute(details.ToggleUpdateLocationCommand);
            // Tapping Audi 1 drops it, leaving the three unit codes asserted below.
            SelectUnit(details, "Group1", "Audi 1");

            Ui.Execute(details.SaveCommand);

            // Waiting for the refresh to end too, so the list read below is the one reloaded after
            // the save.
            AppSession.WaitUntil(() => !details.IsEditing && !list.IsRefreshing && list.FilteredGeofences?.Any(g => g.Name == "Kantoor") == true);
            var saved = Ui.Get(() => list.FilteredGeofences.Single(g => g.Name == "Kantoor"));
            // Compared to 6 decimal places, since the map centre is a computed double.
            Assert.Equal(52.2, saved.Lat, 6);
            Assert.Equal(5.3, saved.Lon, 6);
            Assert.Equal(new[] { "Code0", "Code2", "Code3" }, saved.EventNotifications.Select(n => n.UnitCode).OrderBy(c => c));
            Assert.All(saved.EventNotifications, n => Assert.Equal("GO", n.EventCode));
        }

        [Fact]
        public void DeleteGeofence_WhileSearching_StaysGoneWhenTheSearchIsCleared()
        {
            var app = Ui.LoginDemo();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;
            AppSession.WaitUntil(() => list.FilteredGeofences?.Count == 3);
            Ui.Run(() => list.SearchText = "culemborg");

            // The only geofence the search shows is Geofence 2.
            Ui.Execute(list.DeleteGeofenceCommand, Ui.Get(() => list.FilteredGeofences.Single()));

            // Both the filtered list and the server must have lost it.
            AppSession.WaitUntil(() => list.FilteredGeofences.Count == 0 && JobSteps.DemoServer.GetGeofences().Result.All(g => g.Name != "Geofence 2"));
            Ui.Run(() => list.SearchText = "");
            // With the search cleared only the other two show, so the deleted geofence does not
            // come back from the unfiltered list.
            Assert.Equal(new[] { "Geofence 1", "Geofence 3" }, Ui.Get(() => list.FilteredGeofences.Select(g => g.Name).OrderBy(n => n).ToList()));
        }

        [Fact]
        public void AddGeofence_TappedBeforeTheListHasLoaded_OpensTheDetails()
        {
            var app = Ui.LoginDemo();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;

            // No wait for the list here: the tap comes while the geofences may still be loading.
            Ui.Execute(list.AddGeofenceCommand);

            var details = WaitForDetails(app).ViewModel;
            AppSession.WaitUntil(() => details.IsUpdatingLocation && details.SelectedGeofence.Lat == 52.09);
        }

        [Fact]
        public void EditGeofence_Cancelled_LeavesItsNameAndRadiusAsTheyWere()
        {
            var app = Ui.LoginDemo();
            var list = JobSteps.OpenTab<GeofenceListView>(app).ViewModel;
            AppSession.WaitUntil(() => list.FilteredGeofences?.Count == 3);
            Ui.Run(() => list.SetSelectedGeofence(list.FilteredGeofences.First(g => g.Name == "Geofence 1")));
            var details = WaitForDetails(app).ViewModel;
            var radius = Ui.Get(() => details.SelectedGeofence.Radius);

            Ui.Execute(details.EditCommand);
            Ui.Run(() =>
            {
                details.GeofenceName = "Kantoor";
                // Picks an index whose radius differs from the current one: index 5 if the radius
                // is already 2000 (index 4), else index 4.
                details.RadiusIndex = radius == 2000 ? 5 : 4;
            });
            Ui.Execute(details.CancelEditCommand);

            // Cancelling restores both the name and the radius.
            Assert.Equal("Geofence 1", Ui.Get(() => details.GeofenceName));
            Assert.Equal(radius, Ui.Get(() => details.SelectedGeofence.Radius));
            Ui.Execute(details.ClosePageCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            // The list still shows the original name after the page closes.
            Assert.Contains("Geofence 1", Ui.Get(() => list.FilteredGeofences.Select(g => g.Name).ToList()));
        }

        /// <summary>
        /// Waits for the page, then reads it on the UI thread.
        /// </summary>
        static GeofenceDetailsPage WaitForDetails(App app)
        {
            AppSession.WaitUntil(() => app.ActivePage is GeofenceDetailsPage);
            return (GeofenceDetailsPage)Ui.Get(() => app.ActivePage);
        }

        /// <summary>The units overlay: opens the group and taps the unit, then closes.</summary>
        static void SelectUnit(GeofenceDetailsViewModel details, string group, string unitName)
        {
            // The map's load after login (~15 s in Demo mode) ends by re-applying its filter to the
            // units' IsSelected, which the overlay's checkboxes share: wait until the map shows its units.
            var home = Ui.Get(() => App.Instance.TabsPage.Children.OfType<HomeView>().Single().ViewModel);
            // The second argument allows up to 30 seconds, since the wait can be long in Demo
            // mode.
            AppSession.WaitUntil(() => home.GroupedUnits.Count > 0 && !home.IsBusy, 30);
            Ui.Execute(details.ToggleSelectUnitsCommand);
            // The overlay's group row appears once its units have loaded.
            AppSession.WaitUntil(() => details.GroupedUnits?.Any(u => u.IsGroup && u.UnitName == group) == true);
            // Taps are ignored while the units load.
            AppSession.WaitUntil(() => !details.IsBusy);
            // Selecting the group row opens it to show its units.
            Ui.Run(() => details.SelectedGeofenceUnit = details.GroupedUnits.First(u => u.IsGroup && u.UnitName == group));
            AppSession.WaitUntil(() => details.GroupedUnits.Any(u => u.UnitName == unitName));
            var unit = Ui.Get(() => details.GroupedUnits.First(u => u.UnitName == unitName));
            // The state before the tap is kept so the wait below works whether the tap selects or
            // deselects the unit.
            var selected = unit.IsSelected;
            Ui.Run(() => details.SelectedGeofenceUnit = unit);
            // The tap's effect: the checkbox and the geofence's units follow it.
            AppSession.WaitUntil(() => unit.IsSelected != selected
                && details.SelectedGeofence.EventNotifications.Any(n => n.UnitCode == unit.UnitCode) != selected);
            // The same command closes the overlay again.
            Ui.Execute(details.ToggleSelectUnitsCommand);
        }
    }
}
