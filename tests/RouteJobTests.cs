/*
 * Opens routes from the first page of Audi 0's rides and checks the map: the line through the
 * positions, the Start and Finish pins, the colour by ride type, and the alert for a ride without
 * positions. The tests share ObjectsSession as an xUnit collection fixture. Each test opens the
 * unit's details page with objects.Open and closes it with objects.Close, which leaves the app
 * where the next test expects it. OpenRoute taps a ride row and waits for its route page.
 * WaitForRoute waits until the line and the Finish pin are drawn, and Close returns to the details
 * page.
 */
using System.Collections.Specialized;
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Headless;
using Xunit;
using Polyline = Xamarin.Forms.Maps.Polyline;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Route details opened from the first page of rides of Audi 0 (rides 1 to 20; the workbook has
    /// positions for each but ride 19).
    /// </summary>
    [Collection("Objects")]
    public class RouteJobTests
    {
        /// <summary>
        /// Shared by every test in the Objects collection, and holds the app.
        /// </summary>
        readonly ObjectsSession objects;

        public RouteJobTests(ObjectsSession objects)
        {
            this.objects = objects;
        }

        /// <summary>Taps the ride's row on the unit's details page and waits for its route page.</summary>
        RouteDetailsPage OpenRoute(UnitDetailsPage page, int rideId)
        {
            // The ride object is read from the page's list so that the route page can be matched
            // to it by reference.
            var ride = OnScreen.Read(() => page.ViewModel.Rides.First(r => r.Id == rideId));
            var row = UnitDetailsJobTests.RideRow(page, ride);
            // The first view in the row that has a tap gesture is tapped.
            Ui.Tap(OnScreen.First<View>(row, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
            // The page has to be a route page showing this ride, not one left over from before.
            AppSession.WaitUntil(() => objects.App.ActivePage is RouteDetailsPage route && ((RouteDetailsViewModel)route.BindingContext).SelectedRide == ride);
            return (RouteDetailsPage)OnScreen.Read(() => objects.App.ActivePage);
        }

        static CustomMap MapOf(RouteDetailsPage route) => OnScreen.First<CustomMap>(route);

        /// <summary>Waits until the route is drawn: the line through every position, then the Finish pin.</summary>
        static Polyline WaitForRoute(RouteDetailsPage route, int positions)
        {
            var map = MapOf(route);
            // Waits for a labelled Finish pin and a single line that holds all the positions.
            AppSession.WaitUntil(() => map.Pins.Any(p => p.Label != null && ((CustomPin)p).Name == "Finish")
                && map.MapElements.OfType<Polyline>().Single().Geopath.Count == positions);
            return OnScreen.Read(() => map.MapElements.OfType<Polyline>().Single());
        }

        void Close(RouteDetailsPage route)
        {
            // Closes the route page with its close button, then waits to be back on the details
            // page.
            OnScreen.Click(OnScreen.First<CloseButton>(route));
            AppSession.WaitUntil(() => objects.App.ActivePage is UnitDetailsPage);
        }

        [Fact]
        public void Route_IsDrawnThroughItsPositionsFromStartToFinish()
        {
            var page = objects.Open("Group1", "Audi 0");

            var route = OpenRoute(page, 20);

            // Ride 20 has four positions, and the line runs from the first to the last.
            var line = WaitForRoute(route, 4);
            Assert.Equal(new Position(52.24, 5.4), line.Geopath.First());
            Assert.Equal(new Position(52.18, 5.3), line.Geopath.Last());
            Assert.Equal(Color.Gray, line.StrokeColor);
            var pins = MapOf(route).Pins.Cast<CustomPin>().ToList();
            Assert.Equal(new[] { "Start", "Finish" }, pins.Select(p => p.Name));
            // The Start pin sits at the line's first position, and the Finish pin's label is an
            // address.
            Assert.Equal(line.Geopath.First(), pins[0].Position);
            Assert.Equal("Molenweg 9, Ede", pins[1].Label);
            Close(route);
            objects.Close(page);
        }

        [Fact]
        public void Route_OpenedAgainIsDrawnOnTheMainThread()
        {
            var page = objects.Open("Group1", "Audi 0");
            var route = OpenRoute(page, 20);
            WaitForRoute(route, 4);
            Close(route);
            // The map of the closed route page is watched, because the reopened route draws on it.
            var map = MapOf(route);
            var changes = new System.Collections.Concurrent.ConcurrentQueue<(NotifyCollectionChangedAction Action, bool OnMainThread)>();
            // Each change is recorded together with whether it came on the main thread.
            NotifyCollectionChangedEventHandler record = (s, e) => changes.Enqueue((e.Action, Platform.IsMainThread));
            ((INotifyCollectionChanged)map.Pins).CollectionChanged += record;
            ((INotifyCollectionChanged)map.MapElements).CollectionChanged += record;

            route = OpenRoute(page, 20);

            // Cleared twice, then the Start pin, the line and the Finish pin are added.
            AppSession.WaitUntil(() => changes.Count(c => c.Action == NotifyCollectionChangedAction.Add) == 3);
            // Every change, the clears included, must come on the main thread.
            Assert.All(changes, c => Assert.True(c.OnMainThread));
            Close(route);
            objects.Close(page);
        }

        [Fact]
        public void Route_WithoutPositionsShowsNoRouteFound()
        {
            var page = objects.Open("Group1", "Audi 0");
            // The alert count is taken before opening, so only a new alert is waited for.
            int alerts = Platform.Alerts.Count;

            var route = OpenRoute(page, 19);

            var alert = OnScreen.WaitForAlert("No route found", alerts);
            Assert.Equal("Try selecting another object.", alert.Message);
            // No line is drawn for a ride without positions.
            Assert.Empty(MapOf(route).MapElements);
            Close(route);
            objects.Close(page);
        }

        [Fact]
        public void Route_ReclassifiedIsRedrawnInTheNewTypesColour()
        {
            var page = objects.Open("Group1", "Audi 0");
            var route = OpenRoute(page, 18);
            var ride = ((RouteDetailsViewModel)route.BindingContext).SelectedRide;
            // The target is the type the ride does not have, so the swipe changes it.
            var type = ride.RideType == RideType.Private ? RideType.Business : RideType.Private;
            WaitForRoute(route, 4);

            var swipe = OnScreen.First<SwipeView>(route);
            // Picks the visible swipe item whose command sets that type.
            var item = OnScreen.Read(() => swipe.RightItems.OfType<SwipeItemView>().First(i => i.IsVisible
                && i.Command == (type == RideType.Private ? ((RouteDetailsViewModel)route.BindingContext).SetPrivateTripCommand : ((RouteDetailsViewModel)route.BindingContext).SetBusinessTripCommand)));
            Ui.Run(item.OnInvoked);

            // The route is redrawn once the type has changed, with the line in the ride's new type
            // colour.
            AppSession.WaitUntil(() => ride.RideType == type && MapOf(route).MapElements.OfType<Polyline>().SingleOrDefault()?.StrokeColor == ride.RideTypeColor);
            WaitForRoute(route, 4);
            Close(route);
            // The change shows in the details page's ride list too.
            Assert.Equal(type, page.ViewModel.Rides.First(r => r.Id == 18).RideType);
            objects.Close(page);
        }
    }
}
