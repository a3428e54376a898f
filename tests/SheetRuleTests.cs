/*
 * Checks how GoogleSheetClient turns fetched sheet rows into typed models. The cases cover number,
 * enum, boolean, text and date cells, rows whose cells cannot be read, and a fetch that fails. The
 * tests run in the rule-tests collection, so the shared Demo app is started before any of them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Models;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// GoogleSheetClient's row conversion, on the gviz tables the servers stand-in builds from
    /// TestData/sheets. Sheet 999001 holds rides whose cells break the sheet rules.
    /// </summary>
    [Collection(RuleTestsApp.Name)]
    public class SheetRuleTests
    {
        /// <summary>
        /// Every fetch below uses this workbook id, and the second argument picks the sheet inside
        /// it.
        /// </summary>
        private const string Workbook = "YOUR_WORKBOOK_ID";

        private readonly GoogleSheetClient sheets = new GoogleSheetClient();

        [Fact]
        public async Task GetItems_ConvertsEachCellOfTheWorkbookToItsPropertyType()
        {
            var units = (await sheets.GetItems<Unit>(Workbook, "128901490")).ToList();

            // Ids are compared in sheet order, so the conversion is expected to keep the order of
            // the rows.
            Assert.Equal(new[] { 0, 1, 3, 97, 98 }, units.Select(u => u.Id));
            var audi1 = units.Single(u => u.Id == 1);
            Assert.Equal("1001", audi1.UnitCode);
            Assert.Equal(51.95425, audi1.Lat);
            Assert.Equal(272, audi1.Direction);
            Assert.Equal(UnitState.Green, audi1.ActualState);
            Assert.Equal(UnitType.Personenauto, audi1.UnitTypeId);
            Assert.Equal(UsageType.Km, audi1.UsageType);
            Assert.True(audi1.RideRegistration);
            Assert.False(units.Single(u => u.Id == 3).SoftwareImmobilizerEnabled);
            Assert.Null(units.Single(u => u.Id == 97).GroupLabel);

            var ride = (await sheets.GetItems<Ride>(Workbook, "860766102")).Single(r => r.Id == 2);
            // Start and Stop are compared through .DateTime, which is the clock value without its
            // offset, so the check gives the same result in any time zone.
            Assert.Equal(new DateTime(2025, 9, 1, 16, 0, 0), ride.Start.DateTime);
            Assert.Equal(new DateTime(2025, 9, 1, 16, 22, 0), ride.Stop.DateTime);
            Assert.Equal(RideType.Private, ride.RideType);
            Assert.Equal(13d, ride.Distance);
        }

        [Fact]
        public async Task GetItems_KeepsARowWithAnUnreadableDateOrEnumNumberButDropsOneWithACellThatDoesNotFit()
        {
            var rides = (await sheets.GetItems<Ride>(Workbook, "999001")).ToList();

            // Only rides 1 and 2 come back from this sheet; any other row in it is expected to be
            // dropped as a whole rather than partly filled.
            Assert.Equal(new[] { 1, 2 }, rides.Select(r => r.Id));
            Assert.Equal(RideType.Commute, rides[0].RideType);
            Assert.Equal(new DateTime(2025, 9, 1, 7, 49, 0), rides[0].Start.DateTime);
            // Ride 1 is kept even though its stop cell could not be read; Stop is simply left at
            // its default value.
            Assert.Equal(default, rides[0].Stop);
            Assert.Equal(RideType.Private, rides[1].RideType);
        }

        [Fact]
        public void ConvertRowToType_KeepsARowWhoseNumberAndEnumCellsHaveNoValue()
        {
            // This table is built by hand with column labels that match Ride property names, so no
            // fetch is involved.
            var table = new Table { cols = new[] { new Col { id = "A", label = "Id" }, new Col { id = "B", label = "UnitId" }, new Col { id = "C", label = "RideType" } } };
            // Cells B and C are C objects with no v, which tests empty values for an int property
            // and an enum property.
            var row = new Row { c = new[] { new C { v = 5.0 }, new C(), new C() } };

            var ride = sheets.ConvertRowToType<Ride>(row, table, 0);

            Assert.Equal(5, ride.Id);
            Assert.Equal(0, ride.UnitId);
            // The empty cells leave the defaults in place: 0 for UnitId and the enum's zero value
            // for RideType, and the row is not rejected.
            Assert.Equal(default, ride.RideType);
        }

        [Fact]
        public async Task GetItems_GivesAnEmptyListWhenTheSheetCannotBeFetched()
        {
            // A sheet id the fetch cannot serve is expected to give an empty sequence and not to
            // throw.
            Assert.Empty(await sheets.GetItems<Unit>(Workbook, "404"));
        }
    }
}
