/*
 * Checks DemoClient against its workbook data: ride paging, the choice between a vehicle and an
 * equipment dashboard, and a geofence saved before the list is loaded. The dashboard tests call
 * GetRides first. One of them checks that rides loaded for one unit do not change another unit's
 * dashboard.
 */
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Models;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// DemoClient's rides and dashboard over the small workbook: unit 0 has rides 1 to 25 in sheet
    /// order, the other units none.
    /// </summary>
    [Collection(RuleTestsApp.Name)]
    public class DemoClientRuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a fresh DemoClient.
        /// </summary>
        private readonly DemoClient demo = new DemoClient(App.Logger);

        [Fact]
        public async Task GetRides_GivesTheUnitsRidesInPagesCountedFromOne()
        {
            // Pages count from one: page 1 of size 20 gives ids 1 to 20, and page 2 gives the 5
            // left, ids 21 to 25.
            Assert.Equal(Enumerable.Range(1, 20), (await demo.GetRides(0, 20, 1)).Select(r => r.Id));
            Assert.Equal(Enumerable.Range(21, 5), (await demo.GetRides(0, 20, 2)).Select(r => r.Id));
            // Unit 1 has no rides, so even its first page is empty.
            Assert.Empty(await demo.GetRides(1, 20, 1));
        }

        [Fact]
        public async Task GetDashboard_OfAUnitWithRides_TotalsItsRides()
        {
            await demo.GetRides(0, 20, 1);

            var dashboard = await demo.GetDashboard(0);

            // A unit with rides gets a vehicle dashboard only.
            Assert.Null(dashboard.Equipment);
            Assert.Equal(1027, dashboard.Vehicle.CurrentMilage);
            Assert.Equal(151, dashboard.Vehicle.YearlyDrivenPrivateKilometers);
            Assert.Equal("Kerkstraat 4, Amersfoort", dashboard.Vehicle.LastLocation);
            Assert.Equal("Code0", dashboard.Vehicle.UnitCode);
        }

        [Theory]
        [InlineData(3, "Code3", 1500, 1200, 150)]
        [InlineData(1, "1001", -1, -1, -1)]
        public async Task GetDashboard_OfAUnitWithoutRides_GivesItsEquipmentFigures(int unitId, string unitCode, double ignition, double operating, double pto)
        {
            // Both units have no rides. Unit 3 has equipment figures, while unit 1 gets -1 for all
            // three and its code is "1001".
            await demo.GetRides(unitId, 20, 1);

            var dashboard = await demo.GetDashboard(unitId);

            Assert.Null(dashboard.Vehicle);
            Assert.Equal(ignition, dashboard.Equipment.CurrentIgnitionTime);
            Assert.Equal(operating, dashboard.Equipment.CurrentOperatingTime);
            Assert.Equal(pto, dashboard.Equipment.CurrentPtoOperatingTime);
            Assert.Equal(unitCode, dashboard.Equipment.UnitCode);
        }

        [Fact]
        public async Task GetDashboard_AfterTheRidesOfAnotherUnit_GivesTheAskedUnitsOwnFigures()
        {
            await demo.GetRides(0, 20, 1);
            // Unit 0's rides are loaded, yet unit 1 still gets no vehicle figures.
            Assert.Null((await demo.GetDashboard(1)).Vehicle);

            await demo.GetRides(1, 20, 1);
            // Loading unit 1's rides afterwards leaves unit 0's total at 1027.
            Assert.Equal(1027, (await demo.GetDashboard(0)).Vehicle.CurrentMilage);
        }

        [Fact]
        public async Task SaveGeofence_BeforeTheGeofencesAreLoaded_AddsItToTheStoredOnes()
        {
            var geofence = new Geofence { Id = 4, Name = "Depot" };

            // The same instance comes back, not a copy.
            Assert.Same(geofence, await demo.SaveGeofence(geofence));

            // Id 4 is appended after the three stored geofences, although GetGeofences had not
            // been called before the save.
            Assert.Equal(new[] { 1, 2, 3, 4 }, (await demo.GetGeofences()).Select(g => g.Id));
        }
    }
}
