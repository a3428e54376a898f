/*
 * Runs the in-app test suites chosen by a TestType on the live app, one after another, and reports
 * the outcome in an alert. RunTests resets the shared App test state and runs each matching suite
 * in a fixed order. Its finally block shows a summary built from App.TestErrors, App.Checks and
 * App.LogRecords, resets that state again, and restores the normal mode display. A
 * TestFailedException stops the remaining suites without an extra alert, while any other exception
 * is logged, shown and added to TestErrors. All suites share the same delay between steps, passed
 * to Task.Delay in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class TestRunner
    {
        public async Task RunTests(int delay, TestType testType)
        {
            // The duration is measured from here, so it includes the reset and the setup below.
            var start = DateTime.UtcNow;

            try
            {
                // Resets before the first suite so that errors and counts from an earlier run do
                // not appear in this summary.
                ClearTestValues();

                App.AppViewModel.ModeText = "APP TEST";
                App.AppViewModel.Color = Styles.Red;

                LoginTests loginTest = new LoginTests("LOGIN TEST", testType);
                TandCTest tandCTest = new TandCTest("TandC TEST", testType);

                // The login suites start from a logged-out app, and the terms suite runs right
                // after the login suite.
                if (testType == TestType.All || testType == TestType.Login)
                {
                    await App.Instance.Logout(false);
                    await Task.Delay(delay);

                    await loginTest.Run(delay);
                    App.AppViewModel.Color = Styles.Red;
                    await tandCTest.Run(delay);
                }

                // Each block runs when testType is All or its own value. With All, every block
                // runs in this order against the state the previous one left.
                if (testType == TestType.All || testType == TestType.Map)
                {
                    MapTests mapTests = new MapTests("Map TEST", testType);
                    await mapTests.Run(delay);
                    await mapTests.SwitchPinsFastTest(delay);
                    await mapTests.RemoveItemFromListAndMapTest(delay);
                    await mapTests.UpdatePinColorTest(delay);
                    await mapTests.UpdatePinLocationTest(delay);
                }

                if (testType == TestType.All || testType == TestType.AwayMode)
                {
                    MapTests mapTests = new MapTests("Away Mode TEST", testType);
                    await mapTests.AwayModeTest(delay);
                }

                if (testType == TestType.All || testType == TestType.Messages)
                {
                    MessagesTests messages = new MessagesTests("Messages TEST", testType);
                    await messages.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.Geofence)
                {
                    GeofenceTest geofence = new GeofenceTest("Geofence TEST", testType);
                    await geofence.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.Routes)
                {
                    RoutesTests routes = new RoutesTests("Routes TEST", testType);
                    await routes.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.Immobilizer)
                {
                    ImmobilizerTests immobilizer = new ImmobilizerTests("Immobilizer TEST", testType);
                    await immobilizer.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.UpdateApp)
                {
                    UpdateAppTests updateApp = new UpdateAppTests("Update App TEST", testType);
                    await updateApp.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.Maintenance)
                {
                    MaintenanceTests maintenance = new MaintenanceTests("Maintenance TEST", testType);
                    await maintenance.Run(delay);
                }

                if (testType == TestType.All || testType == TestType.Pin)
                {
                    PinTests pin = new PinTests("Pin TEST", testType);
                    await pin.Run(delay);
                }

                // Repro runs only its own sequence and returns early, but the finally block still
                // shows the summary.
                if (testType == TestType.Repro)
                {
                    await ReproHomeTopRowHeightIssueiOS(delay, loginTest, tandCTest);
                    return;
                }

                // With All, login and terms run a second time at the end, starting from the state
                // the last suite left.
                if (testType == TestType.All)
                {
                    await loginTest.Run(delay);
                    await tandCTest.Run(delay);
                }
            }
            catch (TestFailedException) {}
            catch (Exception e)
            {
                // An unexpected error is logged, shown at once, and added to TestErrors so that
                // the summary reports a failure.
                App.Logger.Log(LogType.AppTestFail, "Test error", e.ToString());
                await App.Instance.ActivePage.DisplayAlert("Test error", e.ToString(), "OK");

                App.TestErrors.Add($"Test error: {e}");
            }
            finally
            {
                TimeSpan duration = DateTime.UtcNow - start;
                // A fixed two-second pause before the summary, independent of delay.
                await Task.Delay(2000);
                App.IsRunningTests = false;
                await ShowTestSummary(duration);
                // Runs after the summary because the summary reads TestErrors, Checks and
                // LogRecords, which this resets; it sets IsRunningTests, so that is cleared again
                // for the app to show its alerts.
                ClearTestValues();
                App.IsRunningTests = false;
                // Replaces the "APP TEST" text and red colour set at the start with the display
                // for the current app mode.
                App.AppViewModel.SetMode(App.Instance.Mode);
            }
        }

        /// <summary>
        /// Sets IsRunningTests to true; the finally block of RunTests clears it after calling this.
        /// </summary>
        void ClearTestValues()
        {
            // The cast requires the remote client to be a DemoClient; any other client throws
            // InvalidCastException here.
            ResetDemoClientUnits();

            App.TestErrors = new List<string>();
            App.TestAlert = string.Empty;
            App.LogRecords = new List<LogRecord>();
            App.IsRunningTests = true;
            App.Checks = 0;
            App.TestAcceptTAndCFailed = false;
            App.TestAppUpdateVersion = null;
            App.TestMaintenance = TestMaintenanceMode.Off;
        }

        void ResetDemoClientUnits()
        {
            ((Clients.DemoClient)App.DataService.Remote).TestUnits = null;
        }

        /// <summary>
        /// After the geofence preparation, it runs the login and terms flow twice, logging out
        /// before each round.
        /// </summary>
        private async Task ReproHomeTopRowHeightIssueiOS(int delay, LoginTests loginTest, TandCTest tandCTest)
        {
            //Prep 
            GeofenceTest geofence = new GeofenceTest("ReproHomeOverlayIssue", TestType.Repro);
            await geofence.PrepareReproHomeTopRowHeightIssue(delay);

            //Logout 
            await App.Instance.Logout(false);

            //Run
            await loginTest.Run(delay);
            await tandCTest.Run(delay);

            await App.Instance.Logout(false);

            //Run
            await loginTest.Run(delay);
            await tandCTest.Run(delay);
        }

        /// <summary>
        /// A failure shows only a count, for example "3 tests failed." or "1 test failed". A
        /// success shows the duration, the checks, and the LogRecords count labelled as handled
        /// exceptions. Errors from the alert itself are swallowed so that the finally block can go
        /// on.
        /// </summary>
        private async Task ShowTestSummary(TimeSpan duration)
        {
            try
            {
                string title;
                string message;


                if (App.TestErrors.Any())
                {
                    title = "Tests failed";
                    message = App.TestErrors.Count == 1 ? $"1 test failed" : $"{App.TestErrors.Count} tests failed.";
                }
                else
                {
                    title = "Tests Succeeded";
                    message = $"All app tests succeeded.{Environment.NewLine}{Environment.NewLine} Duration: {duration.TotalSeconds}s.{Environment.NewLine} Checks: {App.Checks}.{Environment.NewLine} " +
                              $" Handled Exceptions: {App.LogRecords.Count}";

                    App.Logger.Log(LogType.AppTestSuccess, "TestRunner", message);
                }

                await App.Instance.ActivePage.DisplayAlert(title, message, "OK");
            }
            catch (Exception)
            {

            }
        }
    }
}
