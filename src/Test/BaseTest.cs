/*
 * Helpers for UI tests that drive the running app: polling waits for a page or tab view, value
 * assertions, and failure reporting. Each check increments the shared App.Checks counter and, for
 * automated tests, refreshes the mode text shown in the app. A failed check goes through
 * ShowTestError, which logs it, adds it to App.TestErrors, asks the user whether to continue, and
 * then throws TestFailedException. A failure therefore reaches the caller as an exception, not as
 * a false result; CheckTestData is the one check that only alerts and returns false.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Enums;

namespace Galdelin.Valroren.Pro.Core.Test
{
    /// <summary>
    /// Base for a named test; the waits cache the page they reached in ActivePage so later alerts
    /// can be shown on it.
    /// </summary>
    public class BaseTest
    {
        private readonly string _testName;
        private readonly TestType _testType;
        /// <summary>
        /// Pause used only by Delay(), in milliseconds.
        /// </summary>
        private readonly int delay = 500;
        /// <summary>
        /// Limit in milliseconds for WaitForPage and WaitForView, and the default for WaitUntil.
        /// </summary>
        private const int Timeout = 5000;

        /// <summary>
        /// Set by the wait methods; ShowTestError and CheckTestData fall back to
        /// App.Instance.ActivePage while it is still null.
        /// </summary>
        public Page ActivePage;
        public BaseViewModel ActiveViewModel;
        
        public async Task Delay()
        {
            await Task.Delay(delay);
        }

        public bool StopTest = false;
        /// <summary>
        /// Set from the test type's name; while non-empty it replaces the source that ShowTestError
        /// logs under.
        /// </summary>
        public string Source { get; set; }

        public BaseTest(string testName, TestType testType)
        {
            Source = testType.ToString();
            _testName = testName;
            _testType = testType;
            // Starts as the bare name; UpdateTitle appends the check count later for automated
            // runs.
            App.AppViewModel.ModeText = _testName;
        }

        private void UpdateTitle()
        {
            // For example, a test named Login after 12 checks shows "Login 12/434"; other test
            // types keep the bare name.
            if (_testType == TestType.Automated)
                App.AppViewModel.ModeText = $"{_testName} {App.Checks}/434";
        }

        public async Task GotoTab<T>()
        {
            var tabMenuPage = App.Instance.TabsPage;

            // On a count other than 5 this throws through ShowTestError, so the tab switch below
            // is skipped.
            await Assert(tabMenuPage.Children.Count == 5, "There should be 5 tabs");

            // The match is on the exact runtime type, so a subclass of T is not found, and First
            // throws if no child matches.
            tabMenuPage.CurrentView = tabMenuPage.Children.First(b => b.GetType() == typeof(T));
        }

        public async Task<bool> WaitForPage<T>()
        {
            App.Checks++;
            UpdateTitle();

            // Elapsed time is wall-clock time since the call, and the page is polled about every
            // millisecond.
            var start = DateTime.UtcNow;

            while (App.Instance.ActivePage is not T)
            {
                if ((DateTime.UtcNow - start).TotalMilliseconds > Timeout)
                {
                    var message = $"Test timeout waiting for Page {typeof(T).ToString().RemovePagesNS()}, " +
                        $"ActivePage = {App.Instance.ActivePage.ToString().RemovePagesNS()}";
                    await ShowTestError(message, "BaseTest.WaitForPage");
                    return false;
                }

                await Task.Delay(1);
            }

            // Cached so later failure alerts appear on the page that was reached.
            ActivePage = App.Instance.ActivePage;

            return true;
        }

        public async Task<bool> WaitForView<T>()
        {
            App.Checks++;
            UpdateTitle();

            var start = DateTime.UtcNow;

            // Views live inside CustomTabPage, so polls until the tab page is active and its
            // ActiveView is T.
            while (App.Instance.ActivePage is not CustomTabPage || App.Instance.ActiveView is not T)
            {
                if ((DateTime.UtcNow - start).TotalMilliseconds > Timeout)
                {
                    var message = $"Test timeout waiting for view {typeof(T).ToString().RemovePagesNS()}, " +
                        $"ActiveView = {App.Instance.ActiveView.ToString().RemovePagesNS()}" +
                        $",  ActivePage = {App.Instance.ActivePage.ToString().RemovePagesNS()}";
                    await ShowTestError(message, "BaseTest.WaitForView");
                    return false;
                }

                await Task.Delay(1);
            }

            ActivePage = App.Instance.ActivePage;

            // Already waited for above; a mismatch throws from ShowTestError, so the true below is
            // reached only when the view matches.
            if (App.Instance.ActiveView is not T)
            {
                var message = $"Test timeout waiting for view {typeof(T).ToString().RemovePagesNS()}, " +
                    $"ActiveView = {App.Instance.ActiveView.ToString().RemovePagesNS()}";

                await ShowTestError(message, "BaseTest.WaitForView");
            }

            return true;
        }

        public async Task<bool> Assert(int actual, int expected, string expectedResultMessage = "")
        {
            App.Checks++;
            UpdateTitle();

            if (expected == actual)
            {
                return true;
            }

            var message = $"Assert failed. expected:{expected}, actual:{actual}. {expectedResultMessage}";
            await ShowTestError(message, "BaseTest.Assert<int>");

            return false;
        }

        public async Task<bool> Assert(string actual, string expected, string expectedResultMessage = "")
        {
            App.Checks++;
            UpdateTitle();

            // Equals is case-sensitive; a null actual counts as a mismatch, while a null expected
            // throws before any check is recorded.
            if (expected.Equals(actual))
            {
                return true;
            }

            var message = $"Assert failed. expected:{expected}, actual:{actual}. {expectedResultMessage}";
            await ShowTestError(message, "BaseTest.Assert<string>");
            return false;
        }

        public async Task<bool> Assert(bool compare, string expectedResultMessage = "")
        {
            App.Checks++;
            UpdateTitle();

            if (compare)
            {
                return true;
            }

            var message = $"Assert failed. {expectedResultMessage}";
            await ShowTestError(message, "BaseTest.Assert<bool>");
            return false;
        }

        public async Task ShowTestError(string message, string source)
        {
            // Because the constructor fills Source, the source passed in is normally ignored.
            if (!string.IsNullOrEmpty(Source))
            {
                source = Source;
            }
            // The object's ToString, which is the full type name unless overridden, is shortened
            // by removing the test namespace.
            message = $"{ToString().RemoveTestNS()}: {message}";
            App.Logger.Log(LogType.AppTestFail, source, message);
            App.TestErrors.Add(message);
            var ex = new TestFailedException();
            ex.FailedMessage = message;

            ActivePage ??= App.Instance.ActivePage;

            // DisplayAlert returns true for the accept button "Continue" and false for "Stop".
            if (!await ActivePage.DisplayAlert("Test error", message, "Continue", "Stop"))
            {
                ex.Stop = true;
            }
            // Thrown after either choice; callers read Stop to tell continuing from stopping.
            throw ex;
        }

        /// <summary>
        /// Treats a timeout as success: WaitUntil is called with showErrorOnTimeout false, so it
        /// returns true instead of reporting an error.
        /// </summary>
        public async Task<bool> WaitWhileConditionDoesNOTHappen(Func<bool> condition, int timeout, string source, string waitingUntilMessage = "")
        {
            return await WaitUntil(condition, source, waitingUntilMessage, timeout, false);
        }
        
        public async Task<bool> WaitUntil(Func<bool> condition, string source, string waitingUntilMessage, 
            int timeout = Timeout, bool showErrorOnTimeout = true)
        {
            App.Checks++;
            UpdateTitle();

            var start = DateTime.UtcNow;

            // An empty source falls back to the test's Source.
            source = string.IsNullOrEmpty(source) ? Source : source.RemoveTestNS();

            // The condition is checked before the first delay, so one that already holds returns
            // without waiting.
            while (!condition.Invoke())
            {
                var executionTime = (DateTime.UtcNow - start).TotalMilliseconds;

                // After three seconds a performance entry is written on every poll, about every
                // 100 ms, until the condition holds or the timeout ends the wait.
                if (executionTime > 3000)
                {
                    App.Logger.Log(LogType.Performance, $"{source}.WaitUntil", $"{source} WaitUntil: {waitingUntilMessage} " +
                        $"took longer than 3 seconds ({executionTime}ms).");
                }

                // With the default 5000 ms timeout, the condition is checked roughly 50 times
                // before this branch fires.
                if (executionTime > timeout)
                {

                    var message = $"Timeout WaitUntil: {waitingUntilMessage}";

                    if (showErrorOnTimeout)
                    {
                        await ShowTestError(message, source);
                    }
                    else
                    {
                        return true;
                    }
                }

                await Task.Delay(100);
            }

            return true;
        }

        /// <summary>
        /// Unlike Assert, it writes no log entry and does not throw; it shows a single-button alert
        /// and returns false for the caller to handle.
        /// </summary>
        public async Task<bool> CheckTestData(int actual, int expected, string expectedResultMessage = "")
        {
            App.Checks++;
            UpdateTitle();

            if (expected == actual)
            {
                return true;
            }

            var message = $"Test Data incorrect. expected:{expected}, actual:{actual}. {expectedResultMessage}";
            App.TestErrors.Add(message);
            ActivePage ??= App.Instance.ActivePage;
            await ActivePage.DisplayAlert("Test error", message, "Stop Test");
            return false;
        }
    }

    public static class TestExtensions
    {
        /// <summary>
        /// Removes the prefix wherever it occurs in the string, not only at the start.
        /// </summary>
        public static string RemoveTestNS(this string name)
        {
            return name.Replace("Galdelin.Valroren.Pro.Core.Test.", "");
        }

        public static string RemovePagesNS(this string name)
        {
            return name.Replace("Galdelin.Valroren.Pro.Core.Pages.", "");
        }
    }


    /// <summary>
    /// Carries the formatted failure message and the user's choice to stop.
    /// </summary>
    public class TestFailedException: Exception
    {
        public string FailedMessage { get; set; }
        public bool Stop { get; set; }
    }
}
