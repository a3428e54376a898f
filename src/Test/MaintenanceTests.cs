/*
 * Switches App.TestMaintenance between its modes and checks both the result of
 * App.Instance.IsInMaintenance and the screen the app shows. Active maintenance must lead to
 * MaintenancePage, while the inactive, null and empty modes must lead to SettingsView. Each step
 * waits for the expected page or view before the mode changes again.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class MaintenanceTests : BaseTest
    {
        public MaintenanceTests(string testName, TestType testType) : base(testName, testType)
        {
        }

        /// <summary>
        /// The active case runs twice: once before the inactive case and once before the empty
        /// case, so both of those start from MaintenancePage.
        /// </summary>
        public async Task Run(int delay)
        {
            App.TestMaintenance = TestMaintenanceMode.ReturnActiveMaintenance;

            var checkMaintenance = await App.Instance.IsInMaintenance();

            await WaitUntil(() => checkMaintenance, ToString(), "1 There should be maintenance", 5000);

            await WaitForPage<MaintenancePage>();

            await Task.Delay(delay);

            App.TestMaintenance = TestMaintenanceMode.ReturnInActiveMaintenance;

            checkMaintenance = await App.Instance.IsInMaintenance();

            await WaitUntil(() => !checkMaintenance, ToString(), "2 There should not be any maintenance", 5000);

            await WaitForView<SettingsView>();

            await Task.Delay(delay);

            App.TestMaintenance = TestMaintenanceMode.ReturnNull;

            checkMaintenance = await App.Instance.IsInMaintenance();

            await WaitUntil(() => !checkMaintenance, ToString(), "3 There should not be any maintenance", 5000);

            await WaitForView<SettingsView>();

            await Task.Delay(delay);

            App.TestMaintenance = TestMaintenanceMode.ReturnActiveMaintenance;

            checkMaintenance = await App.Instance.IsInMaintenance();

            await WaitUntil(() => checkMaintenance, ToString(), "4 There should be maintenance", 5000);

            await WaitForPage<MaintenancePage>();

            await Task.Delay(delay);

            App.TestMaintenance = TestMaintenanceMode.ReturnEmtpyMaintenance;

            checkMaintenance = await App.Instance.IsInMaintenance();

            await WaitUntil(() => !checkMaintenance, ToString(), "5 There should not be any maintenance", 5000);

            await WaitForView<SettingsView>();

            // Resets the override to Off for whatever runs next.
            App.TestMaintenance = TestMaintenanceMode.Off;
        }
    }
}
