/*
 * Opens unit details from the shared Objects session and checks the rides list, ride
 * classification and the dashboard tab for a vehicle and for equipment. The static helpers act on
 * the page's own controls. They build a ride row from the list's item template, open its swipe
 * menu and click one of its actions, or tap a tab header. Each test closes its page at the end, so
 * the shared session can open the next unit.
 */
using System.Linq;
using ContextMenu;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Unit details opened from the Objects tab. Audi 0 has 25 rides in the test workbook (Ids 1 to
    /// 25 in time order; the demo pages through the sheet in that order), Audi 3 is equipment
    /// without rides.
    /// </summary>
    [Collection("Objects")]
    public class UnitDetailsJobTests
    {
        readonly ObjectsSession objects;

        public UnitDetailsJobTests(ObjectsSession objects)
        {
            this.objects = objects;
        }

        /// <summary>The page's ride row for the ride, as the list builds it from its template.</summary>
        public static View RideRow(UnitDetailsPage page, Ride ride) => Ui.Get(() =>
        {
            // The rides list is found by its ItemsSource being the view model's Rides. A fresh row
            // is then created from that list's template and bound to the ride, rather than
            // searching the rows already on screen.
            var rides = OnScreen.All<CollectionView>(page).First(c => c.ItemsSource == page.ViewModel.Rides);
            var row = (View)rides.ItemTemplate.CreateContent();
            row.BindingContext = ride;
            return row;
        });

        /// <summary>
        /// Swipes the ride's row open and taps its action for the given command; the row closes
        /// again once the ride type is saved or refused.
        /// </summary>
        public static BaseContextMenuView SwipeAndTap(UnitDetailsPage page, Ride ride, Command<Ride> action)
        {
            var row = (BaseContextMenuView)RideRow(page, ride);
            Ui.Run(row.ForceOpen);
            // The button must be bound to the given command, and a button whose parent is hidden
            // is skipped.
            OnScreen.Click(OnScreen.First<Button>(row, b => b.Command == action && ((View)b.Parent).IsVisible));
            return row;
        }

        public static void ShowTab(UnitDetailsPage page, TabItem tab) =>
            Ui.Tap(OnScreen.First<TabView>(page, t => t.BindingContext == tab));

        [Fact]
        public void Rides_ComeTwentyAPageEachNewestFirstUntilTheEnd()
        {
            var page = objects.Open("Group1", "Audi 0");
            var vm = page.ViewModel;
            Ui.Execute(vm.PullToRefreshCommand);
            // Pull to refresh loads the first page of 20 rides, which shows Ids 20 down to 1.
            AppSession.WaitUntil(() => vm.Rides?.Count == 20);
            Assert.Equal(Enumerable.Range(1, 20).Reverse(), vm.Rides.Select(r => r.Id));

            Ui.Execute(vm.LoadMoreCommand);
            AppSession.WaitUntil(() => vm.Rides.Count == 25 && !vm.IsLoadingMore);
            // Load more appends the remaining five rides after the first page, as Ids 25 down to
            // 21.
            Assert.Equal(Enumerable.Range(21, 5).Reverse(), vm.Rides.Skip(20).Select(r => r.Id));

            Ui.Execute(vm.LoadMoreCommand);
            // A third load finds nothing more to add. The test waits up to 5 seconds for loading
            // to stop, and the count must stay at 25.
            AppSession.WaitUntil(() => !vm.IsLoadingMore, 5);
            Assert.Equal(25, vm.Rides.Count);
            objects.Close(page);
        }

        [Fact]
        public void Rides_ClassifyingARideKeepsTheNewType()
        {
            var page = objects.Open("Group1", "Audi 0");
            var ride = page.ViewModel.Rides.First(r => r.RideType == RideType.Unassigned);
            int alerts = Platform.Alerts.Count;

            var row = SwipeAndTap(page, ride, page.ViewModel.SetCommutingTripCommand);

            // The new type is shown at once, before the save. It is checked again after the row
            // closes to confirm the save kept it, and no alert may have appeared.
            Assert.Equal(RideType.Commute, ride.RideType);
            AppSession.WaitUntil(() => !row.IsOpen);
            Assert.Equal(RideType.Commute, ride.RideType);
            Assert.Equal(alerts, Platform.Alerts.Count);
            objects.Close(page);
        }

        [Fact]
        public void Rides_ClassifyingRideOneIsRefusedAndRolledBack()
        {
            var page = objects.Open("Group1", "Audi 0");
            var vm = page.ViewModel;
            var ride = vm.Rides.First(r => r.Id == 1);
            var type = ride.RideType;
            int alerts = Platform.Alerts.Count;

            // The command is picked so that it changes the type, whatever the type is now. The
            // save for ride 1 is expected to be refused and the old type restored.
            SwipeAndTap(page, ride, type == RideType.Private ? vm.SetBusinessTripCommand : vm.SetPrivateTripCommand);

            // Only alerts shown after the count taken above are matched.
            var alert = OnScreen.WaitForAlert("Unable to save, try again", alerts);
            Assert.Equal("Please try again later.", alert.Message);
            Assert.Equal(type, ride.RideType);
            objects.Close(page);
        }

        [Fact]
        public void Dashboard_OfAVehicleShowsItsMileageFromItsRides()
        {
            var page = objects.Open("Group1", "Audi 0");
            var vm = page.ViewModel;

            ShowTab(page, vm.Tab2);

            // The dashboard fills in after the tab is shown, so the test waits for IsVehicle
            // before reading any text.
            AppSession.WaitUntil(() => vm.IsVehicle);
            var shown = OnScreen.Texts(page);
            Assert.Contains("Code0", shown);
            Assert.Contains("Kerkstraat 4, Amersfoort", shown);
            Assert.Contains("1027 km", shown);
            Assert.False(vm.IsEquipment);
            // The first tab is shown again before the page is closed.
            ShowTab(page, vm.Tab1);
            objects.Close(page);
        }

        [Fact]
        public void Dashboard_OfEquipmentShowsItsHours()
        {
            var page = objects.Open("Group1", "Audi 3");
            var vm = page.ViewModel;

            ShowTab(page, vm.Tab2);

            AppSession.WaitUntil(() => vm.IsEquipment);
            Assert.Empty(vm.Rides);
            var shown = OnScreen.Texts(page);
            Assert.Contains("Industrieweg 7, Houten", shown);
            // The hour figures are matched by their number and a space only, so the unit text
            // after the space is not checked.
            Assert.Contains(shown, t => t.StartsWith("1500 "));
            Assert.Contains(shown, t => t.StartsWith("1200 "));
            Assert.Contains(shown, t => t.StartsWith("150 "));
            Assert.False(vm.IsVehicle);
            ShowTab(page, vm.Tab1);
            objects.Close(page);
        }
    }
}
