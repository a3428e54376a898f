/*
 * Runs groups of the in-app tester tools from a Demo login and waits for their success summary.
 * The maintenance group is run first, and then the logging and app-mode tools are used. The login
 * group has to show the terms page twice and accept on the second one. While a group runs, alerts
 * are answered without being shown, so the first test waits for IsRunningTests to clear before it
 * uses further tools.
 */
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 19: the tester tools behind 8 taps on the Settings version label, in Demo mode.
    /// </summary>
    public class TesterToolsJobTests
    {
        [Fact]
        public void TesterTools_RunTheMaintenanceGroupToItsSummary_ThenTheAppShowsItsAlertsAgain()
        {
            var app = Ui.LoginDemo();
            var tools = JobSteps.OpenTesterTools(app);

            Ui.Execute(tools.RunMaintenanceTestsCommand);

            var summary = JobSteps.WaitForAlert("Tests Succeeded", seconds: 60);
            Assert.StartsWith("All app tests succeeded.", summary.Message);
            // The run counts as finished only when the tab page is back and IsRunningTests is
            // false. While that flag is set, alerts are not shown, so the Copy session Id alert
            // below could never appear.
            AppSession.WaitUntil(() => app.ActivePage is Galdelin.Valroren.Pro.Core.Pages.CustomTabPage && !App.IsRunningTests);

            // The logging tools: copy the session, then clear the log.
            var shown = Platform.Alerts.Count;
            // The alert count was taken just before this step, so the wait only matches an alert
            // raised by the copy.
            Ui.Execute(tools.CopyLogSessionCommand);
            JobSteps.WaitForAlert("Copy session Id", after: shown);
            Assert.Equal(tools.LogSession, Clipboard.GetTextAsync().Result);
            Ui.Execute(tools.ClearLoggingCommand);
            Assert.False(tools.HasLogging);

            Ui.Execute(tools.ToggleAppModeVisibilityCommand);
            Assert.True(App.AppViewModel.IsAppModeHidden);
            // Toggling a second time makes the app mode visible again for whatever runs next.
            Ui.Execute(tools.ToggleAppModeVisibilityCommand);
        }

        [Fact]
        public void TesterTools_RunTheLoginGroup_AcceptsOnTheTermsPageShownAfterItsLoginAgain()
        {
            var app = Ui.LoginDemo();
            var tools = JobSteps.OpenTesterTools(app);

            Ui.Execute(tools.RunLoginTestsCommand);

            // The group's second failed accept logs out; its login after that shows a new terms page.
            TermsAndConditionsPage first = null, second = null;
            var accepting = false;
            // The poll handles each new terms page once. The first page is only recorded. The
            // second page gets a handler that sets accepting when its view model becomes busy, and
            // the test expects the group's accept to cause that.
            AppSession.WaitUntil(() =>
            {
                if (Platform.ShownPage is TermsAndConditionsPage page && page != first)
                {
                    if (first == null)
                        first = page;
                    else
                    {
                        second = page;
                        // With |=, accepting stays true once it is set, even after IsBusy goes
                        // back to false.
                        page.ViewModel.PropertyChanged += (s, e) => accepting |= e.PropertyName == "IsBusy" && page.ViewModel.IsBusy;
                    }
                }
                return second != null;
            }, 60);

            var summary = JobSteps.WaitForAlert("Tests Succeeded", seconds: 60);
            Assert.StartsWith("All app tests succeeded.", summary.Message);
            // The summary alone does not prove that the accept ran on the page on screen, so the
            // busy flag recorded above is checked as well.
            Assert.True(accepting, "the group accepts on the terms page on screen");
        }
    }
}
