/*
 * Drives the unit list and unit details view models through a fixed sequence of immobilizer
 * scenarios against the demo remote client, and checks the flags, color and icon after each one.
 * Run calls OpenDashboard first, which stores the list view model in vm and the details view model
 * in detailsVm; every later step reads those fields, so OpenDashboard must run before any
 * scenario. Each scenario sets flags on the DemoClient held by App.DataService.Remote, loads or
 * sets the immobilizer through detailsVm, waits for IsImmobilizerBusy to clear and then asserts
 * the outcome. Run ends by returning to Tab1, closing the details page and reselecting the second
 * group.
 */
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Services;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class ImmobilizerTests : BaseTest
    {
        /// <summary>
        /// Copy of the delay passed to Run, so CloseDetailsPage and the end of Run can pause
        /// without taking a parameter.
        /// </summary>
        int _delay;
        /// <summary>
        /// List view model read from the active view in OpenDashboard; it stays null until that
        /// step has run.
        /// </summary>
        UnitListViewModel vm;
        /// <summary>
        /// Details view model taken from the page opened by selecting unit Code0 in OpenDashboard;
        /// it stays null until then.
        /// </summary>
        UnitDetailsViewModel detailsVm;

        public ImmobilizerTests(string testName, TestType testType) : base(testName, testType)
        {
        }

        /// <summary>
        /// State carries over between the steps. For example, TestImmobilizerUpdateFails first
        /// asserts the disabled state left behind by TestImmobilizerUpdateDisable, so reordering
        /// these calls changes what each step starts from.
        /// </summary>
        public async Task Run(int delay)
        {
            _delay = delay;

            await OpenDashboard(delay);
            await TestImmobilizerEnabled(delay);
            await Task.Delay(delay);
            await TestImmobilizerUpdateEnable(delay);
            await Task.Delay(delay);
            await TestImmobilizerUpdateDisable(delay);
            await Task.Delay(delay);
            await TestImmobilizerUpdateFails(delay);
            await Task.Delay(delay);
            await TestImmobilizerDisabled(delay);
            await Task.Delay(delay);
            await TestImmobilizerUnavailable(delay);
            await Task.Delay(delay);

            // Restores Tab1, the tab OpenDashboard found selected when the details page opened,
            // before the page is closed.
            detailsVm.TabSelected(detailsVm.Tab1);

            await CloseDetailsPage();

            await Task.Delay(_delay);

            // Makes the same list selection that OpenDashboard made before opening a unit.
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];
        }

        /// <summary>
        /// Navigates to the unit list, expands the second group, opens unit Code0 and switches its
        /// details to Tab2, asserting the state at each stage; it fills vm and detailsVm for the
        /// rest of Run.
        /// </summary>
        private async Task OpenDashboard(int delay)
        {
            Source = "OpenDashboard";
            await GotoTab<UnitListView>();

            // The view model comes from the active view's binding context, so GotoTab must have
            // completed before this line runs.
            vm = (UnitListViewModel)App.Instance.ActiveView.BindingContext;
            await Task.Delay(delay);

            await Assert(!vm.IsBusy, "IsBusy should be false");
            await Assert(!vm.IsRefreshing, "IsRefreshing should be false");

            await Task.Delay(delay);

            // Selecting this group entry expands it; the count check below expects 19 entries with
            // the second group open.
            vm.SelectedGroupedUnit = vm.GroupedUnits[1];

            await Task.Delay(delay);

            await Assert(vm.GroupedUnits.Count(), 19, "GroupedUnits should contain 10 groups, The second group should be expanded containing 9 units.");
            // Expanding the group must leave no entry marked as selected.
            await Assert(vm.GroupedUnits.Count(b => b.IsSelected), 0, "0 units should be selected");

            // GroupedUnits must contain Code0, because First throws otherwise; selecting that unit
            // opens UnitDetailsPage.
            SelectUnit("Code0");
            await WaitForPage<UnitDetailsPage>();

            await Task.Delay(delay);

            detailsVm = (UnitDetailsViewModel)ActivePage.BindingContext;

            // Waits up to 5000 ms for the details view model to finish loading before its tabs and
            // dashboard are checked.
            await WaitUntil(() => !detailsVm.IsBusy, ToString(), "UnitDetailsViewModel is still busy", 5000);

            var page = (UnitDetailsPage)ActivePage;

            await Assert(detailsVm.Tab1.IsSelected, "Routes tab should be selected");
            await Assert(!detailsVm.Tab2.IsSelected, "Dashboard tab should NOT be selected");
            await Assert(detailsVm.Dashboard.Vehicle != null, "Dashboard.Vehicle should NOT be null");
            await Assert(detailsVm.Dashboard.Equipment == null, "Dashboard.Equipment should be null");

            // Switches to Tab2; every immobilizer scenario runs with this tab selected.
            detailsVm.TabSelected(detailsVm.Tab2);

            await Task.Delay(delay);

            await Assert(!detailsVm.Tab1.IsSelected, "Routes tab should NOT be selected");
            await Assert(detailsVm.Tab2.IsSelected, "Dashboard tab should be selected");
        }

        /// <summary>
        /// The remote reports the immobilizer as on. The expected result is enabled, available and
        /// present, shown red with the lock icon.
        /// </summary>
        private async Task TestImmobilizerEnabled(int delay)
        {
            Source = "TestImmobilizerEnabled";

            // Both the unit's software flag and the demo client's reported state are set before
            // loading, so LoadImmobilizerState sees an enabled immobilizer.
            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;
            ((DemoClient)App.DataService.Remote).IsImmobilizerEnabled = true;

            await detailsVm.LoadImmobilizerState();
            // The busy flag is also polled for up to 5000 ms rather than relying only on the
            // awaited load.
            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, null, "1IsImmobilizerBusy is still busy", 5000);

            await Assert(detailsVm.IsImmobilizerEnabled, "1IsImmobilizerEnabled should be true");
            await Assert(detailsVm.IsImmobilizerAvailable, "1IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "1HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Red, "1ImmobilizerColor should be Red");
            await Assert(detailsVm.ImmobilizerIcon == "lock", "1ImmobilizerIcon should be lock");
        }

        /// <summary>
        /// Requests enabling while the immobilizer is already enabled. It must stay enabled, red,
        /// with the lock icon.
        /// </summary>
        private async Task TestImmobilizerUpdateEnable(int delay)
        {
            Source = "TestImmobilizerUpdateEnable";

            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;

            await detailsVm.SetImmobilizer(true);
            await Task.Delay(delay);

            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, null, "2IsImmobilizerBusy is still busy", 5000);
            // A second wait polls the enabled flag on its own, separately from the busy flag.
            await WaitUntil(() => detailsVm.IsImmobilizerEnabled, "TestImmobilizerUpdateEnable", "2IsImmobilizerEnabled should be true", 5000);

            await Assert(detailsVm.IsImmobilizerEnabled, "2IsImmobilizerEnabled should be true");
            await Assert(detailsVm.IsImmobilizerAvailable, "2IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "2HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Red, "2ImmobilizerColor should be Red");
            await Assert(detailsVm.ImmobilizerIcon == "lock", "2ImmobilizerIcon should be lock");
        }

        /// <summary>
        /// Requests disabling. It must become disabled but stay available and present, shown green
        /// with the unlock icon.
        /// </summary>
        private async Task TestImmobilizerUpdateDisable(int delay)
        {
            Source = "TestImmobilizerUpdateDisable";

            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;

            await detailsVm.SetImmobilizer(false);
            await Task.Delay(delay);

            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, null, "3IsImmobilizerBusy is still busy", 5000);
            await WaitUntil(() => !detailsVm.IsImmobilizerEnabled, "TestImmobilizerUpdateDisable", "3IsImmobilizerEnabled should be false", 5000);

            await Assert(!detailsVm.IsImmobilizerEnabled, "3IsImmobilizerEnabled should be false");
            await Assert(detailsVm.IsImmobilizerAvailable, "3IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "3HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Green, "3ImmobilizerColor should be Green");
            await Assert(detailsVm.ImmobilizerIcon == "unlock", "3ImmobilizerIcon should be unlock");
        }

        /// <summary>
        /// First confirms the disabled state carried over from the previous step. It then makes the
        /// demo client fail the set and requests enabling; the failure alert must appear and the
        /// immobilizer must stay disabled.
        /// </summary>
        private async Task TestImmobilizerUpdateFails(int delay)
        {
            Source = "TestImmobilizerUpdateFails";

            await WaitUntil(() => !detailsVm.IsImmobilizerEnabled, "TestImmobilizerUpdateDisable", "6IsImmobilizerEnabled should be false", 5000);

            await Assert(!detailsVm.IsImmobilizerEnabled, "6IsImmobilizerEnabled should be false");
            await Assert(detailsVm.IsImmobilizerAvailable, "6IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "6HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Green, "6ImmobilizerColor should be Green");
            await Assert(detailsVm.ImmobilizerIcon == "unlock", "6ImmobilizerIcon should be unlock");

            // SetImmobilizerFails makes the demo client reject the set request issued below.
            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;
            ((DemoClient)App.DataService.Remote).SetImmobilizerFails = true;

            await detailsVm.SetImmobilizer(true);
            await Task.Delay(delay);

            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, ToString(), "7IsImmobilizerBusy is still busy", 5000);

            // The alert text recorded in App.TestAlert must equal the localized
            // SetImmobilizerFailed string.
            await Assert(App.TestAlert == AppResources.SetImmobilizerFailed, $"Alert {AppResources.SetImmobilizerFailed} should have been displayed");

            await WaitUntil(() => !detailsVm.IsImmobilizerEnabled, "TestImmobilizerUpdateDisable", "7IsImmobilizerEnabled should be false", 5000);

            await Assert(!detailsVm.IsImmobilizerEnabled, "7IsImmobilizerEnabled should be false");
            await Assert(detailsVm.IsImmobilizerAvailable, "7IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "7HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Green, "7ImmobilizerColor should be Green");
            await Assert(detailsVm.ImmobilizerIcon == "unlock", "7ImmobilizerIcon should be unlock");
        }

        /// <summary>
        /// The remote reports false. The immobilizer must read as not enabled but available and
        /// present, shown green with the unlock icon.
        /// </summary>
        private async Task TestImmobilizerDisabled(int delay)
        {
            Source = "TestImmobilizerDisabled";

            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;
            ((DemoClient)App.DataService.Remote).IsImmobilizerEnabled = false;

            await detailsVm.LoadImmobilizerState();
            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, ToString(), "4IsImmobilizerBusy is still busy", 5000);

            await Assert(!detailsVm.IsImmobilizerEnabled, "4IsImmobilizerEnabled should be true");
            await Assert(detailsVm.IsImmobilizerAvailable, "4IsImmobilizerEnabled should be true");
            await Assert(detailsVm.HasImmobilizer, "4HasImmobilizer should be true");
            await Assert(detailsVm.ImmobilizerColor == Color.Green, "4ImmobilizerColor should be Green");
            await Assert(detailsVm.ImmobilizerIcon == "unlock", "4ImmobilizerIcon should be unlock");
        }

        /// <summary>
        /// The remote reports null. The immobilizer must be neither enabled nor available while
        /// HasImmobilizer stays true; color and icon are not checked in this case.
        /// </summary>
        private async Task TestImmobilizerUnavailable(int delay)
        {
            Source = "TestImmobilizerUnavailable";

            // The demo client's IsImmobilizerEnabled is nullable, and null is the third state
            // tested besides true and false.
            detailsVm.SelectedUnit.SoftwareImmobilizerEnabled = true;
            ((DemoClient)App.DataService.Remote).IsImmobilizerEnabled = null;

            await detailsVm.LoadImmobilizerState();
            await WaitUntil(() => !detailsVm.IsImmobilizerBusy, ToString(), "5IsImmobilizerBusy is still busy", 5000);

            await Assert(!detailsVm.IsImmobilizerEnabled, "5IsImmobilizerEnabled should be false");
            await Assert(!detailsVm.IsImmobilizerAvailable, "5IsImmobilizerEnabled should be false");
            await Assert(detailsVm.HasImmobilizer, "5HasImmobilizer should be true");
        }

        /// <summary>
        /// Pauses, closes the details page through its command, then waits until UnitListView is
        /// the active view again.
        /// </summary>
        private async Task CloseDetailsPage()
        {
            await Task.Delay(_delay);

            detailsVm.ClosePageCommand.Execute(null);
            await WaitForView<UnitListView>();
        }

        /// <summary>
        /// Selects the list entry whose UnitCode matches; First throws InvalidOperationException
        /// when no entry matches.
        /// </summary>
        private void SelectUnit(string unitCode)
        {
            vm.SelectedGroupedUnit = vm.GroupedUnits.First(x => x.UnitCode == unitCode);
        }
    }
}
