// Stand-in for the Plugin.BLE package (2.1 API), namespace Plugin.BLE.Abstractions: the
// DeviceState BluetoothService compares with, and the ScanFilterOptions it scans with (the unit's
// MAC address and the immobilizer service UUID).
using System;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited,
    }

    public class ScanFilterOptions
    {
        public Guid[] ServiceUuids { get; set; }

        public string[] DeviceAddresses { get; set; }
    }
}
