/*
 * Tests that drive the app in Demo mode through AppSession and Ui, checking the forced update
 * page, the maintenance page and the eight-tap hidden bypass on each. Each test either starts the
 * app with a chosen installed version or logs in through Ui.LoginDemo. It then waits until
 * app.ActivePage reaches the expected page type. The maintenance tests first turn on
 * TestInMaintenance in the tester tools and then run ShowSplashCommand.
 */
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 15: the forced update page and the maintenance page, and their hidden bypass, in Demo mode.
    /// </summary>
    public class UpdateAndMaintenanceJobTests
    {
        [Fact]
        public void Update_AnOlderVersionThanTheAppInfoSheet_ShowsTheUpdatePage_ThenTheStoreLink_And8TapsBypassIt()
        {
            var app = StartDemo("1.9.0");
            AppSession.WaitUntil(() => app.ActivePage is UpdateAppPage);
            // The page is read once and reused below for both the Button lookup and the
            // HiddenButton lookup.
            var page = (UpdateAppPage)Ui.Get(() => app.ActivePage);

            // Single() makes the test fail if the page's logical tree holds no Button or more than
            // one.
            var update = Ui.Get(() => Descendants(page).OfType<Button>().Single());
            Ui.Run(() => ((IButtonController)update).SendClicked());
            // The store link counts as opened once some entry in Launcher.Opened contains the Play
            // Store host.
            AppSession.WaitUntil(() => Launcher.Opened.Any(l => l.Contains("play.google.com")));

            // No login step happens in StartDemo, so getting past the update page is expected to
            // land on LoginPage.
            Ui.Tap(Ui.Get(() => page.FindByName<BoxView>("HiddenButton")), 8);
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
        }

        [Fact]
        public void Update_VersionsCompareAsNumbers()
        {
            // "10.0.0" sorts before the sheet's "2.0.0" as text, but is the newer version.
            var app = StartDemo("10.0.0");
            // Reaching LoginPage instead of UpdateAppPage shows that 10.0.0 was taken as newer
            // than the sheet's 2.0.0.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
        }

        [Fact]
        public void Maintenance_TheTesterSwitchShowsThePage_And8TapsBypassIt()
        {
            var app = Ui.LoginDemo();
            var tools = JobSteps.OpenTesterTools(app);
            Ui.Run(() => tools.TestInMaintenance = true);
            // The finally block turns the switch off again even if a wait or the assertion throws.
            try
            {
                Ui.Execute(tools.ShowSplashCommand);
                AppSession.WaitUntil(() => app.ActivePage is MaintenancePage, 15);
                var page = (MaintenancePage)Ui.Get(() => app.ActivePage);
                Assert.Equal("Test Maintenance Mode", Ui.Get(() => page.FindByName<Label>("MaintenanceText").Text));

                Ui.Tap(Ui.Get(() => page.FindByName<BoxView>("HiddenButton")), 8);

                // Past the page, the logged-in user goes on to the tabs.
                AppSession.WaitUntil(() => app.ActivePage is CustomTabPage, 15);
            }
            finally
            {
                Ui.Run(() => tools.TestInMaintenance = false);
            }
        }

        [Fact]
        public void Maintenance_WhenTheWindowIsOver_AResumeLeavesThePage()
        {
            var app = Ui.LoginDemo();
            var tools = JobSteps.OpenTesterTools(app);
            Ui.Run(() => tools.TestInMaintenance = true);
            Ui.Execute(tools.ShowSplashCommand);
            AppSession.WaitUntil(() => app.ActivePage is MaintenancePage, 15);

            // The test window is gone; the MaintenanceSchedule sheet's window lies in the past.
            Ui.Run(() => tools.TestInMaintenance = false);
            // With the switch off, this resume is what the test expects to move the app away from
            // MaintenancePage.
            Ui.Run(() => app.SendResume());

            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage, 15);
        }

        /// <summary>
        /// The lambda passed to AppSession.Start sets Demo mode and the installed version that the
        /// update check compares.
        /// </summary>
        static App StartDemo(string installedVersion) => AppSession.Start(() =>
        {
            LocalStorageHelper.AppMode = AppMode.Demo;
            VersionTracking.SetCurrentVersion(installedVersion);
        });

        /// <summary>
        /// Walks the logical tree depth-first, yielding the element itself before the descendants
        /// of each child in turn.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in element.LogicalChildren)
            {
                foreach (var item in Descendants(child))
                {
                    yield return item;
                }
            }
        }
    }
}
