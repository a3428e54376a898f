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
        private int _delay;
        private UnitListViewModel vm;
        private UnitDetailsViewModel detailsVm;
        private RouteDetailsViewModel routeDetailsVm;

        public RoutesTests(string testName, TestType testType)
            : base(testName, testType)
        { }


        /// <summary>
        /// Expects test data of 100 units in 10 groups; selecting the second group expands its 9
        /// units, giving 10 + 9 = 19 rows.
        /// </summary>
        public async Task Run(int delay)
        {
            _delay = delay;
            await GotoTab<UnitListView>();
            vm = (UnitListViewModel)App.Instance.ActiveView.BindingContext;
            await Task.Delay(delay);
            await Assert(!vm.IsBusy, "IsBusy should be false");
            await Assert(!vm.IsRefreshing, "IsRefreshing should be false");
            await Task.Delay(delay);
            await WaitUntil(() => vm.GroupedUnits?.Count() == 10, ToString(), $"GroupedUnits should have {10} items");
            await Assert(App.Units.Count(), 100, $"Units should have {100} items");
            await Task.Delay(delay);
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];
            await Task.Delay(delay);
            await Assert(vm.GroupedUnits.Count(), 19, "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");
            // Expanding a group selects no unit rows.
            await Assert(vm.GroupedUnits.Count(x => x.IsSelected), 0, "0 units should be selected");

            await TestVehicleDashboardWithMilageRegistration(delay);

            await TestEquipmentWithHours(delay);

            await TestEquipmentWithoutHours(delay);

            // Selecting the same group again collapses it, leaving the list as it was found.
            await Task.Delay(_delay);
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];
        }


        private async Task CloseDetailsPage()
        {
            await Task.Delay(_delay);
            detailsVm.ClosePageCommand.Execute(null);
            await WaitForView<UnitListView>();
        }

        private async Task CloseRouteDetailsPage()
        {
            await Task.Delay(_delay);
            routeDetailsVm.ClosePageCommand.Execute(null);
            await WaitForPage<UnitDetailsPage>();
        }

        private Ride GetRideById(int rideId)
        {
            return detailsVm.Rides.First(x => x.Id == rideId);
        }

        private void SelectUnit(string unitCode)
        {
            vm.SelectedGroupedUnit = vm.GroupedUnits.First(x => x.UnitCode == unitCode);
        }

        private async Task TestRouteDetails()
        {
            // Ride 1 is expected to have no route, which raises the "no route found" alert; ride 2
            // is expected to open normally.
            detailsVm.OpenRoute(detailsVm.Rides[1]);
            await WaitForPage<RouteDetailsPage>();
            routeDetailsVm = (RouteDetailsViewModel)ActivePage.BindingContext;
            await WaitUntil(() => App.TestAlert == AppResources.NoRouteFoundTitle, ToString(), $"{AppResources.NoRouteFoundTitle} message should be displayed for this route");

            await Task.Delay(_delay);
            await CloseRouteDetailsPage();
            await WaitForPage<UnitDetailsPage>();

            detailsVm.OpenRoute(detailsVm.Rides[2]);
            await WaitForPage<RouteDetailsPage>();
            // The longer wait gives the route time to load before the page closes.
            await Task.Delay(3000);
            await CloseRouteDetailsPage();
        }
    }
}
