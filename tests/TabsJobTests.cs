/*
 * Uses the logged-in app of the shared Objects session to check the tab bar. The tests check the
 * five titles in order, that a tap shows only that tab's view and selects only that tab, and that
 * the Messages badge counts unread messages and opens its tab. Each test ends with
 * objects.ShowList(), so the shared session is left in a known state for the tests that follow.
 */
using System.Linq;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>The tab bar of the logged-in app (the Objects session's login).</summary>
    [Collection("Objects")]
    public class TabsJobTests
    {
        readonly ObjectsSession objects;

        public TabsJobTests(ObjectsSession objects)
        {
            this.objects = objects;
        }

        [Fact]
        public void Tabs_EachTabShowsItsViewAlone()
        {
            var tabs = objects.Tabs();
            Assert.Equal(new[] { "Map", "Objects", "Messages", "Geofences", "Settings" }, tabs.Select(t => t.Text));

            foreach (var tab in tabs)
            {
                Ui.Tap(tab);

                // Tab.Index is used to index TabsPage.Children, so the nth tab must match the nth
                // view.
                var view = objects.App.TabsPage.Children[tab.Index];
                Assert.Same(view, objects.App.ActiveView);
                Assert.Equal(new[] { view }, objects.App.TabsPage.Children.Where(v => v.IsVisible));
                Assert.Equal(new[] { tab }, tabs.Where(t => t.IsSelected));
            }
            objects.ShowList();
        }

        [Fact]
        public void Tabs_MessagesBadgeShowsTheUnreadCountAndOpensItsTab()
        {
            var messages = objects.App.TabsPage.GetView<MessageListView>();
            var tab = objects.Tabs()[messages.Index];
            var badge = OnScreen.First<Button>(tab);
            // The unread count is taken before the notification is sent. A null message list
            // counts as 0, and in that case the badge must be hidden.
            int unread = OnScreen.Read(() => messages.ViewModel.Messages?.Count(m => !m.IsRead) ?? 0);
            Assert.Equal(unread > 0, badge.IsVisible);

            // A new message comes in: the tester tools send one to this phone.
            var tools = JobSteps.OpenTesterTools(objects.App);
            Ui.Execute(tools.SendMessageNotificationCommand);

            // The badge must go up by exactly one. The wait allows up to 15 seconds for the
            // notification to arrive.
            AppSession.WaitUntil(() => badge.IsVisible && badge.Text == (unread + 1).ToString(), 15);
            OnScreen.Click(badge);
            AppSession.WaitUntil(() => objects.App.ActiveView == messages && tab.IsSelected);
            objects.ShowList();
        }
    }
}
