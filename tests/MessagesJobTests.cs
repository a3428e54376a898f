using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 11: the Messages tab in Demo mode, with messages sent by the tester tools.
    /// </summary>
    public class MessagesJobTests
    {
        [Fact]
        public void Messages_ListSearchMarkReadOpenDeleteAndLoadMore()
        {
            var app = Ui.LoginDemo();
            JobSteps.WaitForUnits(app);
            var tools = JobSteps.OpenTesterTools(app);
            Ui.Execute(tools.SendMessageNotificationCommand);
            AppSession.WaitUntil(() => App.Messages?.Count == 1 && tools.CanSendNotification);
            Ui.Execute(tools.SendPzNotificationCommand);
            AppSession.WaitUntil(() => App.Messages?.Count == 2 && tools.CanSendNotification);

            var view = JobSteps.OpenTab<MessageListView>(app);
            var list = view.ViewModel;
            AppSession.WaitUntil(() => list.FilteredMessages?.Count == 2 && view.BadgeCount == 2);
            Message plain = Ui.Get(() => list.Messages.Single(m => m.Title == "Message"));
            Message pz = Ui.Get(() => list.Messages.Single(m => m.Title == "PriveZakelijk"));

            Ui.Run(() => list.SearchText = "business");
            Assert.Equal(new[] { pz }, Ui.Get(() => list.FilteredMessages.ToList()));
            Ui.Run(() => list.SearchText = "");
            Assert.Equal(2, Ui.Get(() => list.FilteredMessages.Count));

            Ui.Execute(list.SetMessageReadCommand, plain);
            AppSession.WaitUntil(() => plain.IsRead && view.BadgeCount == 1);

            // A message without a unit opens its details page.
            Ui.Run(() => _ = list.SetSelectedMessage(plain));
            AppSession.WaitUntil(() => app.ActivePage is MessageDetailsPage);
            var page = (MessageDetailsPage)Ui.Get(() => app.ActivePage);
            Assert.Equal("Message", page.ViewModel.PageTitle);
            Assert.Equal(1, view.BadgeCount);
            Ui.Execute(page.ViewModel.ClosePageCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            // An action-1 message opens its unit and is marked read.
            Ui.Run(() => _ = list.SetSelectedMessage(pz));
            AppSession.WaitUntil(() => app.ActivePage is UnitDetailsPage);
            var unit = ((UnitDetailsPage)Ui.Get(() => app.ActivePage)).ViewModel;
            AppSession.WaitUntil(() => unit.PageTitle == "Audi 0" && pz.IsRead && view.BadgeCount == 0);
            Ui.Execute(unit.ClosePageCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            // The list on screen changes on the main thread only.
            bool changedOffMainThread = false;
            Ui.Run(() => list.Messages.CollectionChanged += (s, e) => changedOffMainThread |= !Platform.IsMainThread);
            Ui.Execute(list.DeleteMessageCommand, plain);
            AppSession.WaitUntil(() => list.FilteredMessages.Count == 1 && !list.IsBusy);
            Assert.False(changedOffMainThread);

            Ui.Execute(list.LoadMoreCommand);
            AppSession.WaitUntil(() => !list.IsLoadingMore);
            Assert.Equal(new[] { pz }, Ui.Get(() => list.FilteredMessages.ToList()));

            // A message sent after the delete gets an id of its own: reading it lowers the badge.
            Ui.Execute(tools.SendMessageNotificationCommand);
            AppSession.WaitUntil(() => App.Messages.Count == 2 && tools.CanSendNotification);
            // The send's own refresh may already show both: wait for the list the pull loads again.
            Ui.Execute(list.PullToRefreshCommand);
            AppSession.WaitUntil(() => list.Messages?.Count == 2 && view.BadgeCount == 1);
            Message sent = Ui.Get(() => list.Messages.Single(m => !m.IsRead));
            Assert.NotEqual(pz.Id, sent.Id);
            Ui.Execute(list.SetMessageReadCommand, sent);
            AppSession.WaitUntil(() => sent.IsRead && view.BadgeCount == 0);

            // With 23 messages, 21 of them stored from the day before, the first page holds the
            // 20 newest and load more adds the 3 oldest below them, the search staying on.
            Ui.Run(() => App.Messages.InsertRange(0, Enumerable.Range(0, 21).Select(i =>
                new Message { Id = 100 + i, Title = "Earlier", Body = "", Sent = sent.Sent.AddDays(-1).AddMinutes(i), IsRead = true })));
            var newestFirst = Ui.Get(() => App.Messages.OrderByDescending(m => m.Sent).ToList());
            Ui.Execute(list.PullToRefreshCommand);
            AppSession.WaitUntil(() => list.Messages?.Count == 20 && !list.IsRefreshing);
            Assert.Equal(newestFirst.Take(20), Ui.Get(() => list.Messages.ToList()));
            Ui.Run(() => list.SearchText = "earlier");
            Ui.Execute(list.LoadMoreCommand);
            AppSession.WaitUntil(() => list.Messages.Count == 23 && !list.IsLoadingMore);
            Assert.Equal(newestFirst, Ui.Get(() => list.Messages.ToList()));
            Assert.Equal(newestFirst.Skip(2), Ui.Get(() => list.FilteredMessages.ToList()));

            // A load more that meets the list being pulled again ends, and the next one adds the 3.
            Ui.Execute(list.LoadMoreCommand);
            Ui.Execute(list.PullToRefreshCommand);
            AppSession.WaitUntil(() => list.Messages?.Count == 20 && !list.IsRefreshing && !list.IsLoadingMore);
            Ui.Execute(list.LoadMoreCommand);
            AppSession.WaitUntil(() => list.Messages.Count == 23 && !list.IsLoadingMore);

            // A stored message without data opens its details page.
            Ui.Run(() => _ = list.SetSelectedMessage(list.Messages.Last()));
            AppSession.WaitUntil(() => app.ActivePage is MessageDetailsPage);
        }
    }
}
