/*
 * Logs in through Demo mode, then checks that the user name is "Demo" and that the tab bar holds
 * five pages.
 */
using Galdelin.Valroren.Pro.Core;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    public class DemoLoginTests
    {
        [Fact]
        public void Login_InDemoMode_AcceptsTheTermsAndShowsTheTabs()
        {
            var app = Ui.LoginDemo();

            Assert.Equal("Demo", App.UserName);
            Assert.Equal(5, app.TabsPage.Children.Count);
        }
    }
}
