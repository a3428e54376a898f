/*
 * Checks the unit list and the dashboards of three units from a fixed data set: it expects 100
 * units in 10 groups, expands the second group and opens Code0, Code3 and Code5 one after another.
 * OpenDashboard and CloseDetailsPage bracket each unit check. The list and details view models are
 * kept in fields, so each check reads the page the previous step opened. The delay given to Run is
 * stored for the close helpers, which take no delay of their own.
 */
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public partial class RoutesTests : BaseTest
    {
        /// <summary>
        /// Kept from Run for CloseDetailsPage and CloseRouteDetailsPage.
        /// </summary>
        private int _delay;
        private UnitListViewModel vm;
        /// <summary>
        /// Replaced by OpenDashboard each time a unit page opens; the asserts in the unit checks
        /// read the latest one.
        /// </summary>
        private UnitDetailsViewModel detailsVm;
        private RouteDetailsViewModel routeDetailsVm;

        public RoutesTests(string testName, TestType testType)
            : base(testName, testType)
        { }


        public async Task Run(int delay)
        {
            _delay = delay;
            await GotoTab<UnitListView>();
            vm = (UnitListViewModel)App.Instance.ActiveView.BindingContext;
            await Task.Delay(delay);
            await Assert(!vm.IsBusy, "IsBusy should be false");
            await Assert(!vm.IsRefreshing, "IsRefreshing should be false");
            await Task.Delay(delay);
            // GroupedUnits may still be loading, so its count is waited for rather than asserted
            // at once.
            await WaitUntil(() => vm.GroupedUnits?.Count() == 10, ToString(), $"GroupedUnits should have {10} items");
            await Assert(App.Units.Count(), 100, $"Units should have {100} items");
            await Task.Delay(delay);
            // Selecting a group entry expands it in the same list: 10 group entries plus the 9
            // units of the second group give the 19 entries checked next.
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];
            await Task.Delay(delay);
            await Assert(vm.GroupedUnits.Count(), 19, "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");
            // Expanding a group leaves every entry unselected.
            await Assert(vm.GroupedUnits.Count(x => x.IsSelected), 0, "0 units should be selected");

            await TestVehicleDashboardWithMilageRegistration(delay);

            await TestEquipmentWithHours(delay);

            await TestEquipmentWithoutHours(delay);

            await Task.Delay(_delay);
            // Selects index 1 again at the end, the entry that expanded the second group at the
            // start.
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];
        }


        /// <summary>
        /// Code0 has rides, so its dashboard is a vehicle one with the distance of those rides.
        /// </summary>
        private async Task TestVehicleDashboardWithMilageRegistration(int delay)
        {
            Source = "TestVehicleDashboardWithMilageRegistration";
            await OpenDashboard("Code0", delay);

            await Assert(detailsVm.Rides.Any(), "Rides should NOT be empty");
            await Assert(detailsVm.Dashboard.Vehicle != null, "Dashboard.Vehicle should NOT be null");
            await Assert(detailsVm.Dashboard.Equipment == null, "Dashboard.Equipment should be null");
            await Assert(detailsVm.Dashboard.Vehicle.CurrentMilage > 0, "CurrentMilage should be more than 0");
            await Assert(detailsVm.IsVehicle, "IsVehicle should be true");
            await Assert(!detailsVm.IsEquipment, "IsEquipment should be false");
            await Assert(detailsVm.RouteStackItems != null, "RouteStackItems should NOT be null");

            detailsVm.TabSelected(detailsVm.Tab1);
            await CloseDetailsPage();
        }

        /// <summary>
        /// Code3 (unit Id 3) has no rides; the demo gives it 1500, 1200 and 150 hours.
        /// </summary>
        private async Task TestEquipmentWithHours(int delay)
        {
            Source = "TestEquipmentWithHours";
            await OpenDashboard("Code3", delay);

            await Assert(!detailsVm.Rides.Any(), "Rides should be empty");
            await Assert(detailsVm.Dashboard.Vehicle == null, "Dashboard.Vehicle should be null");
            await Assert(detailsVm.Dashboard.Equipment != null, "Dashboard.Equipment should NOT be null");
            await Assert(detailsVm.IsEquipment, "IsEquipment should be true");
            await Assert(!detailsVm.IsVehicle, "IsVehicle should be false");
            // All three hours are set, so each matching Has flag below must be true.
            await Assert(detailsVm.Dashboard.Equipment.CurrentIgnitionTime == 1500, "CurrentIgnitionTime should be 1500");
            await Assert(detailsVm.Dashboard.Equipment.CurrentOperatingTime == 1200, "CurrentOperatingTime should be 1200");
            await Assert(detailsVm.Dashboard.Equipment.CurrentPtoOperatingTime == 150, "CurrentPtoOperatingTime should be 150");
            await Assert(detailsVm.Dashboard.Equipment.HasCurrentIgnitionTime, "HasCurrentIgnitionTime should be true");
            await Assert(detailsVm.Dashboard.Equipment.HasCurrentOperatingTime, "HasCurrentOperatingTime should be true");
            await Assert(detailsVm.Dashboard.Equipment.HasCurrentPtoOperatingTime, "HasCurrentPtoOperatingTime should be true");

            detailsVm.TabSelected(detailsVm.Tab1);
            await CloseDetailsPage();
        }

        /// <summary>
        /// Code5 has no rides and no demo hours, so every time is -1 and none is shown.
        /// </summary>
        private async Task TestEquipmentWithoutHours(int delay)
        {
            Source = "TestEquipmentWithoutHours";
            await OpenDashboard("Code5", delay);

            await Assert(!detailsVm.Rides.Any(), "Rides should be empty");
            await Assert(detailsVm.Dashboard.Vehicle == null, "Dashboard.Vehicle should be null");
            await Assert(detailsVm.Dashboard.Equipment != null, "Dashboard.Equipment should NOT be null");
            await Assert(detailsVm.IsEquipment, "IsEquipment should be true");
            // With every time at -1, all three Has flags are false.
            await Assert(!detailsVm.Dashboard.Equipment.HasCurrentIgnitionTime, "HasCurrentIgnitionTime should be false");
            await Assert(!detailsVm.Dashboard.Equipment.HasCurrentOperatingTime, "HasCurrentOperatingTime should be false");
            await Assert(!detailsVm.Dashboard.Equipment.HasCurrentPtoOperatingTime, "HasCurrentPtoOperatingTime should be false");

            detailsVm.TabSelected(detailsVm.Tab1);
            await CloseDetailsPage();
        }

        /// <summary>
        /// Opens the unit from the expanded Group1 and shows its dashboard tab. Each test goes back
        /// to the routes tab before closing, so the next unit opens on it as this one did.
        /// </summary>
        private async Task OpenDashboard(string unitCode, int delay)
        {
            await Task.Delay(delay);
            SelectUnit(unitCode);
            await WaitForPage<UnitDetailsPage>();
            // The page loads its data in the background, so the busy flag is given time to be set.
            await Task.Delay(delay);
            detailsVm = (UnitDetailsViewModel)ActivePage.BindingContext;
            await WaitUntil(() => !detailsVm.IsBusy, ToString(), "UnitDetailsViewModel is still busy", 5000);
            // Confirms the page shows the unit picked by code, not one left from an earlier step.
            await Assert(detailsVm.SelectedUnit.UnitCode, unitCode, $"SelectedUnit should be {unitCode}");

            // The unit checks read Dashboard after this switch to Tab2.
            detailsVm.TabSelected(detailsVm.Tab2);
            await Task.Delay(delay);
            await Assert(detailsVm.Tab2.IsSelected, "Dashboard tab should be selected");
        }

        private async Task CloseDetailsPage()
        {
            await Task.Delay(_delay);
            detailsVm.ClosePageCommand.Execute(null);
            // The list is a tab view rather than a page, so the return is awaited with
            // WaitForView.
            await WaitForView<UnitListView>();
        }

        private async Task CloseRouteDetailsPage()
        {
            await Task.Delay(_delay);
            routeDetailsVm.ClosePageCommand.Execute(null);
            // Closing route details goes back to the unit page, not to the list.
            await WaitForPage<UnitDetailsPage>();
        }

        private Ride GetRideById(int rideId)
        {
            return detailsVm.Rides.First(x => x.Id == rideId);
        }

        private void SelectUnit(string unitCode)
        {
            // First throws when no entry has this code, so the unit must be visible in
            // GroupedUnits, here inside the expanded group.
            vm.SelectedGroupedUnit = vm.GroupedUnits.First(x => x.UnitCode == unitCode);
        }

        private async Task TestRouteDetails()
        {
            detailsVm.OpenRoute(detailsVm.Rides[1]);
            await WaitForPage<RouteDetailsPage>();
            routeDetailsVm = (RouteDetailsViewModel)ActivePage.BindingContext;
            await WaitUntil(() => App.TestAlert == AppResources.NoRouteFoundTitle, ToString(), $"{AppResources.NoRouteFoundTitle} message should be displayed for this route");

            await Task.Delay(_delay);
            await CloseRouteDetailsPage();
            await WaitForPage<UnitDetailsPage>();

            detailsVm.OpenRoute(detailsVm.Rides[2]);
            await WaitForPage<RouteDetailsPage>();
            await Task.Delay(3000);
            await CloseRouteDetailsPage();
        }
    }
}
