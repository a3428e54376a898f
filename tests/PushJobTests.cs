/*
 * Runs a push notification through the app in Demo mode. The tester tools send the notification
 * and Demo delivers it into the message list. The test then hands the action service a tap that
 * carries a ride id, as the platform would, and checks that the ride's route page opens and that
 * the message is marked read.
 */
using System.Collections.Generic;
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 16: push notifications in Demo mode.
    /// </summary>
    public class PushJobTests
    {
        [Fact]
        public void Push_TheTestersNotificationArrives_ThenTappingItOpensTheRideAndMarksItRead()
        {
            var app = Ui.LoginDemo();
            JobSteps.WaitForUnits(app);
            var tools = JobSteps.OpenTesterTools(app);
            var messages = Ui.Get(() => app.TabsPage.GetView<MessageListView>());

            // Demo simulates the delivery: the message shows in the list, unread.
            Ui.Execute(tools.SendPzNotificationCommand);
            // The wait covers the list, the tab badge and the send button being enabled again.
            AppSession.WaitUntil(() => messages.ViewModel.Messages?.Count == 1 && messages.BadgeCount == 1 && tools.CanSendNotification);
            var message = Ui.Get(() => messages.ViewModel.Messages.Single());

            // The platform delivers the tap on the notification, which carries a ride.
            var data = new Dictionary<string, string>(message.Data) { ["rideid"] = "20" };
            // The tap carries the message's own data with rideid 20 added, and true marks it as a
            // tap, which opens that ride.
            ServiceContainer.Resolve<IPushNotificationActionService>().PushNotificationReceived(data, true);

            // The limit here is 15 because opening the route takes longer.
            AppSession.WaitUntil(() => app.ActivePage is RouteDetailsPage, 15);
            var route = (RouteDetailsPage)Ui.Get(() => app.ActivePage);
            Assert.Equal(20, Ui.Get(() => ((RouteDetailsViewModel)route.BindingContext).SelectedRide.Id));
            // Opening the ride marks the message read, which empties the badge.
            AppSession.WaitUntil(() => message.IsRead && messages.BadgeCount == 0);
        }
    }
}
