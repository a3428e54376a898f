// Stand-in for the Plugin.BLE package (2.1 API), namespace Plugin.BLE.Abstractions.EventArgs: the
// DeviceEventArgs that DeviceDiscovered and DeviceConnected carry to BluetoothService and
// UnitDetailsViewModel.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device;
    }
}
