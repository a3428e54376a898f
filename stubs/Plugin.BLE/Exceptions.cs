// Stand-in for the Plugin.BLE package (2.1 API), namespace Plugin.BLE.Abstractions.Exceptions:
// BluetoothService.ConnectToDevice catches DeviceConnectionException when a connect fails.
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string deviceName, string message) : base(message)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }
}
