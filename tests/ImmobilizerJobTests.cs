/*
 * Drives the immobilizer on a unit's details page in Demo mode. A test opens a unit from the
 * Objects tab and selects Tab2, which loads the state. It then waits until IsImmobilizerBusy
 * clears before disabling the immobilizer. Results are checked on the view model and on the demo
 * server through JobSteps.DemoServer, whose SetImmobilizerFails and IsImmobilizerEnabled hooks set
 * its answers. The Bluetooth tests reset CrossBluetoothLE first, then read the fake box's Written
 * payloads and set its WriteResult.
 */
using Galdelin.Valroren.Pro.Core;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 10: the immobilizer on a unit's dashboard, in Demo mode.
    /// </summary>
    public class ImmobilizerJobTests
    {
        [Fact]
        public void Unlock_ThroughTheServer_ShowsTheUnlockedState()
        {
            var app = Ui.LoginDemo();
            var details = JobSteps.OpenUnit(app, "Code0");
            // Selecting the second tab loads the immobilizer state.
            Ui.Run(() => details.TabSelected(details.Tab2));
            AppSession.WaitUntil(() => details.IsImmobilizerEnabled && !details.IsImmobilizerBusy);
            Assert.Equal(Color.Red, details.ImmobilizerColor);

            Ui.Execute(details.DisableImmobilizerCommand);

            AppSession.WaitUntil(() => !details.IsImmobilizerEnabled && !details.IsImmobilizerBusy);
            Assert.Equal(Color.Green, details.ImmobilizerColor);
            Assert.Equal("unlock", details.ImmobilizerIcon);
            // The unlock reached the demo server's state.
            Assert.False(JobSteps.DemoServer.IsImmobilizerEnabled);
        }

        [Fact]
        public void Unlock_WhenTheServerFails_AlertsAndKeepsTheLock_ThenAnUnknownStateIsUnavailable()
        {
            var app = Ui.LoginDemo();
            var details = JobSteps.OpenUnit(app, "Code0");
            Ui.Run(() => details.TabSelected(details.Tab2));
            AppSession.WaitUntil(() => details.IsImmobilizerEnabled && !details.IsImmobilizerBusy);

            // Makes the server's next set fail.
            JobSteps.DemoServer.SetImmobilizerFails = true;
            Ui.Execute(details.DisableImmobilizerCommand);

            JobSteps.WaitForAlert("Unable to set immobilizer state. Please select a vehicle that supports this feature, or try again");
            Assert.True(details.IsImmobilizerEnabled);
            Assert.Equal("lock", details.ImmobilizerIcon);

            // A null state is unknown: re-selecting the tab reloads it, which makes the
            // immobilizer unavailable while HasImmobilizer stays true.
            JobSteps.DemoServer.IsImmobilizerEnabled = null;
            Ui.Run(() => details.TabSelected(details.Tab2));
            AppSession.WaitUntil(() => !details.IsImmobilizerAvailable && !details.IsImmobilizerBusy);
            Assert.True(details.HasImmobilizer);
        }

        [Fact]
        public void Unlock_ForABluetoothUnit_WritesTheCommandToTheBox_AndFallsBackToTheServer()
        {
            // A fresh fake box, so the count of written payloads starts at zero.
            CrossBluetoothLE.Reset();
            var app = Ui.LoginDemo();
            // The box takes the unit code as a number: Audi 1's code is 1001.
            var details = JobSteps.OpenUnit(app, "1001");
            // The scan button is found on the page before the tab changes.
            var scan = OnScreen.First<Button>(Ui.Get(() => app.ActivePage), b => b.Command == details.ScanBluetoothCommand);
            Ui.Run(() => details.TabSelected(details.Tab2));
            AppSession.WaitUntil(() => details.IsImmobilizerEnabled && !details.IsImmobilizerBusy);
            Assert.True(Ui.Get(() => scan.IsVisible));

            Ui.Execute(details.DisableImmobilizerCommand);

            AppSession.WaitUntil(() => CrossBluetoothLE.Box.Written.Count == 1 && !details.IsImmobilizerBusy);
            var payload = CrossBluetoothLE.Box.Written[0];
            // The payload holds ASCII "M2C" in bytes 0 to 2, the unit code 1001 as an Int32 from
            // byte 4, and zeros in bytes 13 and 14.
            Assert.Equal("M2C", System.Text.Encoding.ASCII.GetString(payload, 0, 3));
            Assert.Equal(1001, System.BitConverter.ToInt32(payload, 4));
            Assert.Equal(new byte[] { 0, 0 }, payload[13..15]);
            // The box took the write, so the server was not asked and still reads enabled.
            Assert.True(JobSteps.DemoServer.IsImmobilizerEnabled);

            // A box that refuses the write: the server is asked instead.
            CrossBluetoothLE.Box.WriteResult = false;
            Ui.Execute(details.DisableImmobilizerCommand);
            // The second write is refused, and the server's state turns false.
            AppSession.WaitUntil(() => CrossBluetoothLE.Box.Written.Count == 2 && JobSteps.DemoServer.IsImmobilizerEnabled == false);

            // The scan button finds the box again and sends the latest command.
            OnScreen.Click(scan);
            // A third payload shows the scan sent the command again.
            AppSession.WaitUntil(() => CrossBluetoothLE.Box.Written.Count == 3);
        }

        [Fact]
        public void Unlock_ForABluetoothUnit_WhenTheBoxAndTheServerBothFail_KeepsTheLock()
        {
            CrossBluetoothLE.Reset();
            var app = Ui.LoginDemo();
            var details = JobSteps.OpenUnit(app, "1001");
            Ui.Run(() => details.TabSelected(details.Tab2));
            AppSession.WaitUntil(() => details.IsImmobilizerEnabled && !details.IsImmobilizerBusy);
            CrossBluetoothLE.Box.WriteResult = false;
            JobSteps.DemoServer.SetImmobilizerFails = true;

            Ui.Execute(details.DisableImmobilizerCommand);

            // Ends when the box, written to and refused, is let go.
            AppSession.WaitUntil(() => CrossBluetoothLE.Box.Written.Count == 1 && CrossBluetoothLE.Box.State == DeviceState.Disconnected);
            // The flag reads false here, which shows the server was asked and its failure was used
            // up.
            Assert.False(JobSteps.DemoServer.SetImmobilizerFails);
            Assert.True(details.IsImmobilizerEnabled);
            Assert.Equal("lock", details.ImmobilizerIcon);
        }

        [Fact]
        public void Offline_TheStateComesFromTheCachedUnits()
        {
            var app = Ui.LoginDemo();
            // Loading the units online fills the cache the offline test reads.
            JobSteps.WaitForUnits(app);

            Connectivity.SetNetworkAccess(NetworkAccess.None);
            // Cutting network access switches the app into offline mode.
            AppSession.WaitUntil(() => App.OfflineMode);
            var details = JobSteps.OpenUnit(app, "Code0");

            // Offline the details open on the dashboard, with the state the cache holds.
            Assert.True(details.Tab2.IsSelected);
            AppSession.WaitUntil(() => details.IsImmobilizerEnabled && details.IsImmobilizerAvailable && !details.IsImmobilizerBusy);
        }
    }
}
