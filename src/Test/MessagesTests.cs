/*
 * Drives the message tab end to end through its view models: it empties the local messages, sends
 * test notifications through the settings view model and checks how the list and the unit or
 * message details pages react. Run fixes the order: one unhandled PriveZakelijk notification, a
 * tap on it, a tap with a changed item id, then a handled PriveZakelijk and a handled Message
 * notification. Across these steps the expected list count grows to 1, 2 and 3. The listVm and
 * settings fields are filled by Run and read by every helper, so the helpers only work after Run
 * has set them.
 */
using Galdelin.Valroren.Frontend.Api.Models.PushNotifications;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class MessagesTests : BaseTest
    {
        /// <summary>
        /// Set in Run from the active message tab and read by every helper; each helper assumes Run
        /// has already assigned it.
        /// </summary>
        private MessageListViewModel listVm;
        /// <summary>
        /// Taken from the settings tab rather than the active view, since test notifications are
        /// sent and flagged through this view model.
        /// </summary>
        private SettingsViewModel settings;

        public MessagesTests(string testName, TestType testType)
            : base(testName, testType)
        { }


        public async Task Run(int delay)
        {
            await Assert(App.IsLoggedIn, "User should be logged in");

            await GotoTab<MessageListView>();
            // The cast relies on GotoTab having made the message list the active view.
            listVm = (MessageListViewModel)App.Instance.ActiveView.BindingContext;
            settings = App.Instance.TabsPage.GetView<SettingsView>().ViewModel;

            // Starting from an emptied store gives the baseline the count checks build on: 0 now,
            // then 1, 2 and 3 after each received message.
            await App.Instance.ClearLocalMessages();
            await listVm.RefreshMessages();
            // Both busy flags are awaited before NoResults and the count are checked, so the
            // asserts see the finished refresh.
            await WaitUntil(() => !listVm.IsBusy, ToString(), "IsBusy should be false");
            await WaitUntil(() => !listVm.IsRefreshing, ToString(), "IsRefreshing should be false");
            await Assert(listVm.NoResults, "NoResults should be true");
            await Assert(listVm.Messages.Count == 0, "There should be 0 messages");

            await ReceiveMessage(1, ActionType.PriveZakelijk, false);
            await Delay();

            await TapPZMessage();

            await Delay();

            // Reuses the PZ message tapped above, with its itemid changed in place on the list
            // item.
            await TapPZMessageWithNonExistentUnitId();

            await Delay();

            await ReceivePZMessageAndHandleAction(2);

            await Delay();

            await ReceiveMessageAndHandleAction(3);

            await Delay();

            App.Messages = null;
            await listVm.RefreshMessages();

            await App.Instance.PopToRoot();
        }

        private async Task ReceiveMessage(int messageCount, ActionType action, bool handleAction)
        {
            // The suffix of the sent text is the number of messages held before sending; after the
            // clear, a null or empty App.Messages both give Message0.
            var count = 0;
            if (App.Messages != null)
                count = App.Messages.Count;

            // Set before SendTestNotification so the flag is in place when the notification is
            // sent; Run passes false only on the first call.
            settings.TestHandleNotificationAction = handleAction;
            var message = await settings.SendTestNotification(action, $"Message{count}");

            await WaitUntil(() => !listVm.NoResults, ToString(), "NoResults should be false");
            await WaitUntil(() => listVm.Messages?.Count == messageCount, ToString(), $"There should be {messageCount} message");
            // Index 0 is compared with the message just sent, so this holds only if the list puts
            // the newest message first.
            var receivedMessage = listVm.Messages[0];
            await Assert(receivedMessage.Title == message.Title, "Title should be " + message.Title);
            await Assert(receivedMessage.Body == message.Body, "Message should be " + message.Body);

            // Unread state and a badge of 1 are checked only when the action is not handled; in
            // Run that is only the first message, while it is the single one in the list.
            if (!handleAction)
            {
                await Assert(!receivedMessage.IsRead, "ReceiveMessage: IsRead should be false");
                await CheckBadgeCount(1);
            }
        }

        private async Task TapPZMessage()
        {
            await Delay();
            var message = listVm.Messages[0];
            await listVm.SetSelectedMessage(message);
            await WaitForPage<UnitDetailsPage>();
            var detailsVm = (UnitDetailsViewModel)ActivePage.BindingContext;
            // App.SelectedUnit is read inside the lambda on each poll, so the title is compared
            // with the unit selected by the tap.
            await WaitUntil(() => detailsVm.PageTitle == App.SelectedUnit?.UnitName, ToString(), "Page title should be " + App.SelectedUnit?.UnitName);
            // A null first entry counts as unread, so the wait goes on instead of reading IsRead
            // from null.
            await WaitUntil(() => App.Messages[0]?.IsRead ?? false, ToString(), "TapPZMessage: IsRead should be true");
            await WaitUntil(() => !detailsVm.IsBusy, ToString(), "TapPZMessage: IsBusy should be false");
        }

        private async Task TapPZMessageWithNonExistentUnitId()
        {
            await Delay();
            var message = listVm.Messages[0];
            // First throws if the message has no itemid entry; the PZ message received in Run is
            // expected to carry one.
            var messageData = message.MessageData.First(x => x.Name == "itemid");
            messageData.Value = "-123";

            await listVm.SetSelectedMessage(message);
            // The details page is still expected to open after the alert, showing its NoResults
            // state.
            await WaitUntil(() => App.TestAlert == "Object", ToString(), "An alert should be displayed: \"Not Found Object\"");
            await WaitForPage<UnitDetailsPage>();
            var detailsVm = (UnitDetailsViewModel)ActivePage.BindingContext;
            await WaitUntil(() => detailsVm.NoResults, ToString(), "No results should be displayed");
        }

        private async Task CheckBadgeCount(int expectedBadgeCount)
        {
            // The cast assumes the active page is the custom tab page whose selected tab is the
            // message tab.
            var tabPage = (CustomTabPage)App.Instance.ActivePage;
            await Assert(tabPage.SelectedTab.BadgeCount == expectedBadgeCount, $"Badgecount should be {expectedBadgeCount} but is {tabPage.SelectedTab.BadgeCount}");
        }

        private async Task ReceivePZMessageAndHandleAction(int messageCount)
        {
            // Passing true skips the unread and badge checks inside ReceiveMessage; handling is
            // expected to open UnitDetailsPage and mark the message read.
            await ReceiveMessage(messageCount, ActionType.PriveZakelijk, true);
            await Delay();
            await WaitForPage<UnitDetailsPage>();
            // receivedMessage is captured once, so the wait polls IsRead on that same object.
            var receivedMessage = listVm.Messages[0];
            await WaitUntil(() => receivedMessage.IsRead, ToString(), "ReceivePZMessageAndHandleAction: IsRead should be true");
            var detailsVm = (UnitDetailsViewModel)ActivePage.BindingContext;
            await WaitUntil(() => !detailsVm.IsBusy, ToString(), "TapPZMessage: IsBusy should be false");
        }

        private async Task ReceiveMessageAndHandleAction(int messageCount)
        {
            await ReceiveMessage(messageCount, ActionType.Message, true);
            // A Message action opens MessageDetailsPage instead of the unit page.
            await WaitForPage<MessageDetailsPage>();
            var receivedMessage = listVm.Messages[0];
            await WaitUntil(() => receivedMessage.IsRead, ToString(), "ReceiveMessageAndHandleAction: IsRead should be true");
        }
    }
}
