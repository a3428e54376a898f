// Stand-in for the Plugin.BLE package (2.1 API), namespace Plugin.BLE.Abstractions.Contracts: the
// interfaces and enums BluetoothService uses (IBluetoothLE, IAdapter, IDevice, IService,
// ICharacteristic, BluetoothState, ScanMode). ICharacteristic.WriteAsync returns Task<bool> as in 2.x.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState
    {
        Unknown,
        Unavailable,
        Unauthorized,
        TurningOn,
        On,
        TurningOff,
        Off,
    }

    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency,
    }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceEventArgs> DeviceConnected;

        bool IsScanning { get; }

        ScanMode ScanMode { get; set; }

        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default);

        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// Only Name, State and GetServiceAsync are declared here. Plugin.BLE's IDevice also has
    /// members such as Id and Rssi.
    /// </summary>
    public interface IDevice
    {
        string Name { get; }

        DeviceState State { get; }

        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
    }
}
