/*
 * Tests the Home view's map tab on one shared Demo login that MapSession holds, which xUnit builds
 * once and passes to every test of MapJobTests. Tests that change the filter call Restore first,
 * and most call it again at the end. They rely on Restore bringing the shared view model and map
 * back to two collapsed groups, no pins and the filter open. Changes go through Ui and OnScreen so
 * they run on the main thread, and AppSession.WaitUntil polls for results that arrive
 * asynchronously.
 */
using System;
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// One Demo login for the map jobs: logged in, the Map tab shown and its units loaded (two
    /// simulated calls per unit, about 15 s for the 5 units of the test workbook).
    /// </summary>
    public sealed class MapSession
    {
        /// <summary>
        /// The constructor blocks until the first load has filled GroupedUnits and IsBusy is false,
        /// so no test taps a list that would ignore it.
        /// </summary>
        public MapSession()
        {
            App = Ui.LoginDemo();
            Home = App.TabsPage.GetView<HomeView>();
            // The second argument is a limit in seconds; 40 leaves room over the roughly 15 s
            // load.
            AppSession.WaitUntil(() => Vm.GroupedUnits.Count > 0 && !Vm.IsBusy, 40);
        }

        public App App { get; }
        public HomeView Home { get; }
        /// <summary>
        /// Vm is read through Home on each access rather than cached.
        /// </summary>
        public HomeViewModel Vm => Home.ViewModel;

        /// <summary>Waits until the map is not loading units (the list ignores taps meanwhile).</summary>
        public void WaitIdle() => AppSession.WaitUntil(() => !Vm.IsBusy, 30);

        /// <summary>Taps a row of the filter list: a group header expands or collapses, a unit toggles.</summary>
        public void TapRow(string name)
        {
            // Without this wait, a tap during a unit reload would be ignored.
            WaitIdle();
            OnScreen.TapRow(Home, name);
        }

        /// <summary>Taps the radio button of a row: a group selects or deselects all its units.</summary>
        public void TapRadio(string name)
        {
            WaitIdle();
            // This executes the command with the Unit found by name instead of tapping a control;
            // First throws if no row has that name, as for a unit inside a collapsed group.
            Ui.Run(() => Vm.ToggleSelectUnitCommand.Execute(Vm.GroupedUnits.First(u => u.UnitName == name)));
        }

        public string[] Rows() => OnScreen.Read(() => Vm.GroupedUnits.Select(u => u.UnitName).ToArray());

        /// <summary>
        /// Labels are sorted, so tests compare against alphabetical arrays whatever order the pins
        /// were added in.
        /// </summary>
        public string[] PinLabels() => OnScreen.Read(() => Home.Map.Pins.Select(p => p.Label).OrderBy(l => l).ToArray());

        public void TapPin(string label)
        {
            // The pin is looked up on the main thread and clicked in a separate Ui.Run; First
            // throws if no pin has the label.
            var pin = Ui.Get(() => Home.Map.Pins.First(p => p.Label == label));
            Ui.Run(() => pin.SendMarkerClick());
        }

        /// <summary>
        /// The tests use this click to clear the unit selected by a pin tap.
        /// </summary>
        public void TapMap() => Ui.Run(() => Home.Map.SendMapClicked(new Position(52, 5)));

        /// <summary>
        /// Back to how the map came up: no search, no selection, groups collapsed, the filter open.
        /// Tried again if a reload of the units (the map reloads them on a tap or a move, at most
        /// every 30 s) ignored the taps.
        /// </summary>
        public void Restore()
        {
            // The map tap comes first so a selected unit's details are cleared, and the empty
            // search makes GroupedUnits show groups again.
            TapMap();
            Ui.Run(() => Vm.SearchText = "");
            // The loop has no condition; only the break below ends it, at the latest on attempt 3.
            for (int attempt = 1; ; attempt++)
            {
                WaitIdle();
                // This reads App.Units rather than GroupedUnits, so units in collapsed groups are
                // deselected too. The list is copied with ToList, so assigning SelectedFilterUnit
                // cannot change what is being enumerated.
                foreach (var unit in Ui.Get(() => App.Units.Where(u => u.IsSelected).ToList()))
                {
                    Ui.Run(() => Vm.SelectedFilterUnit = unit);
                }
                // Expanded groups are collapsed only after their units are deselected.
                foreach (var group in Ui.Get(() => Vm.GroupedUnits.Where(u => u.IsGroup && u.IsExpanded).ToList()))
                {
                    Ui.Run(() => Vm.SelectedFilterUnit = group);
                }
                // The command toggles, so it runs only when the filter is closed.
                if (!Ui.Get(() => Vm.IsFilteringUnits))
                {
                    Ui.Execute(Vm.ToggleFilterUnitsCommand);
                }
                // A reload that lands just after the taps can undo them, so the end state is
                // checked with Holds rather than a single read. If it fails, the loop goes round
                // again. After attempt 3 it stops and the assertion below reports the state.
                if (AppSession.Holds(() => Vm.GroupedUnits.All(u => u.IsGroup) && Home.Map.Pins.Count == 0 && Vm.IsFilteringUnits, 2) || attempt == 3)
                {
                    break;
                }
            }
            Assert.Equal(new[] { "My Objects", "Group1" }, Rows());
        }
    }

    /// <summary>
    /// IClassFixture gives all these tests the same MapSession, and xUnit runs them one at a time
    /// within the class.
    /// </summary>
    public class MapJobTests : IClassFixture<MapSession>
    {
        readonly MapSession map;

        public MapJobTests(MapSession map)
        {
            this.map = map;
        }

        [Fact]
        public void Map_ListsTheLoadedUnitsByGroupWithNoPins()
        {
            map.Restore();

            Assert.Equal(new[] { "My Objects", "Group1" }, map.Rows());
            // App.Units is static and counts all 5 units, not only the rows shown.
            Assert.Equal(5, App.Units.Count);
            Assert.Empty(map.PinLabels());
        }

        [Fact]
        public void Map_SearchShowsTheMatchingUnitsWithoutGroups()
        {
            map.Restore();

            Ui.Run(() => map.Vm.SearchText = "code 9");

            // Rows are sorted because search results carry no group order.
            Assert.Equal(new[] { "Audi 97", "Audi 98" }, map.Rows().OrderBy(n => n));
            Ui.Run(() => map.Vm.SearchText = "");
            // The search is cleared and the test waits until the groups return, leaving the list
            // as Restore expects.
            AppSession.WaitUntil(() => map.Rows().SequenceEqual(new[] { "My Objects", "Group1" }));
        }

        [Fact]
        public void Map_GroupExpandsAndItsRadioPinsAllItsUnits()
        {
            map.Restore();

            map.TapRow("Group1");
            // Expanding Group1 inserts its three units right after its header.
            Assert.Equal(new[] { "My Objects", "Group1", "Audi 0", "Audi 1", "Audi 3" }, map.Rows());
            Assert.Empty(map.PinLabels());

            map.TapRadio("Group1");
            Assert.Equal(new[] { "Audi 0", "Audi 1", "Audi 3" }, map.PinLabels());
            // Four selected rows means the group header plus its three units.
            Assert.Equal(4, map.Vm.GroupedUnits.Count(u => u.IsSelected));
            var pin = OnScreen.Read(() => map.Home.Map.Pins.First(p => p.Label == "Audi 0"));
            Assert.Equal(new Position(52.03619, 5.72047), pin.Position);
            Assert.Equal("red_circle", pin.Address);

            // A second radio tap deselects every unit of the group, removing all three pins.
            map.TapRadio("Group1");
            Assert.Empty(map.PinLabels());
            map.Restore();
        }

        [Fact]
        public void Map_SingleUnitTogglesItsPinAndMarksItsGroupPartlySelected()
        {
            map.Restore();
            map.TapRow("My Objects");

            map.TapRow("Audi 98");

            Assert.Equal(new[] { "Audi 98" }, map.PinLabels());
            var group = map.Vm.GroupedUnits.First(u => u.UnitName == "My Objects");
            // With one of the two units of My Objects selected, the group is only partly selected.
            Assert.False(group.IsSelected);
            Assert.True(group.HasSelectedItems);

            map.TapRow("Audi 97");
            Assert.Equal(new[] { "Audi 97", "Audi 98" }, map.PinLabels());
            // Selecting the second unit makes the whole group count as selected.
            Assert.True(group.IsSelected);

            map.TapRow("Audi 98");
            Assert.Equal(new[] { "Audi 97" }, map.PinLabels());
            map.Restore();
        }

        [Fact]
        public void Map_TappingAPinShowsThatUnitAndTappingTheMapClearsIt()
        {
            map.Restore();
            map.TapRow("Group1");
            map.TapRow("Audi 1");
            // Restore left the filter open; this toggle closes it before the pin is tapped.
            Ui.Execute(map.Vm.ToggleFilterUnitsCommand);

            map.TapPin("Audi 1");

            AppSession.WaitUntil(() => map.Vm.IsUnitSelected);
            var shown = OnScreen.Texts(map.Home);
            Assert.Contains("Audi 1", shown);
            Assert.Contains("Kerkstraat 55, Arnhem", shown);
            Assert.Contains("1001", shown);

            // The map click clears the selection, and with it the address text.
            map.TapMap();
            AppSession.WaitUntil(() => !map.Vm.IsUnitSelected);
            Assert.DoesNotContain("Kerkstraat 55, Arnhem", OnScreen.Texts(map.Home));
            map.Restore();
        }

        [Fact]
        public void Map_SwitchingPinsQuicklyKeepsEachUnitsAwayMode()
        {
            map.Restore();
            map.TapRow("My Objects");
            map.TapRow("Audi 97");
            map.TapRow("Group1");
            map.TapRow("Audi 1");
            Ui.Execute(map.Vm.ToggleFilterUnitsCommand);
            map.TapPin("Audi 97");
            // Audi 97's away mode must have loaded and be enabled before the quick switch starts.
            AppSession.WaitUntil(() => map.Vm.SelectedUnit?.EnhancedSurveillance != null && map.Vm.IsCloseSurveillanceEnabled);

            // Audi 1's away mode takes a second to load (it has none); Audi 97 is tapped before.
            map.TapPin("Audi 1");
            map.TapPin("Audi 97");
            // The fixed 1.5 s sleep lets Audi 1's slower away-mode load finish, so the assertions
            // catch it if it overwrote Audi 97's state.
            System.Threading.Thread.Sleep(1500);

            Assert.Equal("Audi 97", map.Vm.SelectedUnit.UnitName);
            Assert.True(map.Vm.IsCloseSurveillanceEnabled);
            Assert.Equal(Styles.Green, map.Vm.CloseSurveillanceColor);
            map.Restore();
        }

        [Fact]
        public void Map_TypeButtonSwitchesBetweenStreetAndHybrid()
        {
            // No Restore is needed: the second click returns the map type and the button text to
            // where they started.
            var button = OnScreen.First<Button>(map.Home, b => b.Text == "\uF7A2");

            OnScreen.Click(button);
            Assert.Equal(MapType.Hybrid, map.Home.Map.MapType);
            Assert.Equal("\uF279", button.Text);

            OnScreen.Click(button);
            Assert.Equal(MapType.Street, map.Home.Map.MapType);
            Assert.Equal("\uF7A2", button.Text);
        }

        [Fact]
        public void Map_MyLocationButtonCentresOnThePhonesPosition()
        {
            // The last known location is set before the click so the button centres on it.
            Ui.Run(() => Geolocation.SetLastKnownLocation(new Location(51.5, 5.5)));
            var button = OnScreen.First<Button>(map.Home, b => b.Text == "\uF05B");

            OnScreen.Click(button);

            AppSession.WaitUntil(() => map.Home.Map.IsShowingUser);
            Assert.Equal(new Position(51.5, 5.5), map.Home.Map.VisibleRegion.Center);
        }

        [Fact]
        public void AwayMode_AnEndDateInThePastShowsInvalidDate()
        {
            // The alert count is taken before saving so WaitForAlert looks only at alerts raised
            // by this save.
            OpenAwayModeOf("Audi 97");
            var endedOn = map.Vm.SelectedUnit.EnhancedSurveillance.EndedOn;
            int alerts = Platform.Alerts.Count;

            Ui.Run(() =>
            {
                map.Vm.HasEnhancedSurveillanceEndDate = true;
                map.Vm.CloseSurveillanceUntilDate = DateTime.Today;
                // Today at 00:00 is already past, so the end date counts as invalid.
                map.Vm.CloseSurveillanceUntilTime = TimeSpan.Zero;
            });
            Ui.Execute(map.Vm.SaveEnhancedSurveillanceCommand);

            OnScreen.WaitForAlert("Invalid Dates", alerts);
            Assert.True(map.Vm.IsEditingSurveillance);
            // The rejected save leaves the editor open and EndedOn unchanged.
            Assert.Equal(endedOn, map.Vm.SelectedUnit.EnhancedSurveillance.EndedOn);
            map.Restore();
        }

        [Fact]
        public void AwayMode_SavingAnEndDateKeepsItOnAndClosesTheEditor()
        {
            OpenAwayModeOf("Audi 97");
            // For example, if today is the 10th, until is the 12th at 09:00.
            var until = DateTime.Today.AddDays(2).AddHours(9);

            Ui.Run(() =>
            {
                map.Vm.HasEnhancedSurveillanceEndDate = true;
                map.Vm.CloseSurveillanceUntilDate = until.Date;
                map.Vm.CloseSurveillanceUntilTime = until.TimeOfDay;
            });
            Assert.True(map.Vm.CanSaveCloseSurveillance);
            Ui.Execute(map.Vm.SaveEnhancedSurveillanceCommand);

            AppSession.WaitUntil(() => !map.Vm.IsEditingSurveillance);
            Assert.Equal(until, map.Vm.SelectedUnit.EnhancedSurveillance.EndedOn);
            Assert.True(map.Vm.IsCloseSurveillanceEnabled);
            Assert.Equal(Styles.Green, map.Vm.CloseSurveillanceColor);

            // Changing only the end time enables Save again.
            Ui.Execute(map.Vm.ToggleEditSurveillanceCommand);
            AppSession.WaitUntil(() => map.Vm.IsEditingSurveillance);
            var timePicker = OnScreen.First<TimePicker>(map.Home);
            // Save is found as the only Button beside the time picker; Single throws if there is
            // none or more than one.
            var save = OnScreen.Read(() => ((StackLayout)timePicker.Parent).Children.OfType<Button>().Single());
            Assert.False(save.IsEnabled);
            // Moving the time from 09:00 to 10:00 is the only change, and it is enough to enable
            // Save.
            Ui.Run(() => timePicker.Time = new TimeSpan(10, 0, 0));
            Assert.True(save.IsEnabled);
            map.Restore();
        }

        /// <summary>Puts the unit on the map, taps its pin and opens its away-mode editor.</summary>
        void OpenAwayModeOf(string unit)
        {
            // The unit must belong to My Objects, since only that header is expanded here.
            map.Restore();
            map.TapRow("My Objects");
            map.TapRow(unit);
            Ui.Execute(map.Vm.ToggleFilterUnitsCommand);
            map.TapPin(unit);
            AppSession.WaitUntil(() => map.Vm.SelectedUnit?.EnhancedSurveillance != null);
            Assert.True(map.Vm.IsCloseSurveillanceEnabled);

            Ui.Execute(map.Vm.ToggleEditSurveillanceCommand);

            AppSession.WaitUntil(() => map.Vm.IsEditingSurveillance);
            Assert.Contains("Away mode", OnScreen.Texts(map.Home));
        }
    }
}
