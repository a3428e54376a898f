// Stand-in for the Plugin.BLE package (2.1 API), namespace Plugin.BLE: BluetoothService reads
// CrossBluetoothLE.Current and its Adapter to find a unit's immobilizer box, connect to it and write
// commands. Here the radio holds ONE box (CrossBluetoothLE.Box) whose identity, Bluetooth state and
// scan time the head or a test sets; the bytes the app writes to it are kept in Box.Written.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();

        /// <summary>
        /// The phone's Bluetooth state. Default On.
        /// </summary>
        public static BluetoothState State { get; set; } = BluetoothState.On;

        /// <summary>
        /// The one immobilizer box in range, or null for none.
        /// </summary>
        public static ImmobilizerBox Box { get; set; } = new ImmobilizerBox();

        /// <summary>
        /// How long a scan runs when nothing stops it, in milliseconds. Default 10000.
        /// </summary>
        public static int ScanTimeout { get; set; } = 10000;

        /// <summary>
        /// Test hook: a phone whose app has just started: Bluetooth on, a new box in range, the
        /// default scan time, and no handlers left on the adapter from an earlier app.
        /// </summary>
        public static void Reset()
        {
            State = BluetoothState.On;
            Box = new ImmobilizerBox();
            ScanTimeout = 10000;
            ((Adapter)Current.Adapter).DropHandlers();
        }
    }

    /// <summary>
    /// The immobilizer box: it advertises Name and its service, is found by its Address (MAC),
    /// and keeps every payload written to its characteristic. BluetoothService accepts it when
    /// Name ends with the last 6 hex digits of the unit's BLEMacAddress.
    /// </summary>
    public class ImmobilizerBox : IDevice
    {
        private readonly object gate = new object();
        private readonly List<byte[]> written = new List<byte[]>();

        public string Name { get; set; } = "M2C-DDEEFF";

        /// <summary>
        /// The MAC address a scan filter's DeviceAddresses is compared with (case and ':' / '-'
        /// ignored).
        /// </summary>
        public string Address { get; set; } = "AA:BB:CC:DD:EE:FF";

        public Guid ServiceUuid { get; set; } = new Guid("DA323430-4E57-490C-8D07-DBFB20E41253");

        public Guid CharacteristicUuid { get; set; } = new Guid("DA323432-4E57-490C-8D07-DBFB20E41253");

        /// <summary>
        /// What a write to the characteristic returns while connected. Default true.
        /// </summary>
        public bool WriteResult { get; set; } = true;

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        /// <summary>
        /// A copy of every payload written while connected, oldest first.
        /// </summary>
        public IReadOnlyList<byte[]> Written
        {
            get
            {
                lock (gate)
                {
                    return written.ToArray();
                }
            }
        }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            IService service = id == ServiceUuid ? new Service(this) : null;
            return Task.FromResult(service);
        }

        internal bool Write(byte[] data)
        {
            if (State != DeviceState.Connected)
                return false;
            lock (gate)
            {
                written.Add((byte[])data.Clone());
            }
            return WriteResult;
        }
    }

    internal class BluetoothLE : IBluetoothLE
    {
        public BluetoothState State => CrossBluetoothLE.State;

        public IAdapter Adapter { get; } = new Adapter();
    }

    internal class Adapter : IAdapter
    {
        private readonly object gate = new object();
        private TaskCompletionSource<bool> scanStopped;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        internal void DropHandlers()
        {
            DeviceDiscovered = null;
            DeviceConnected = null;
        }

        public bool IsScanning
        {
            get
            {
                lock (gate)
                {
                    return scanStopped != null;
                }
            }
        }

        public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<bool> stopped;
            lock (gate)
            {
                if (scanStopped != null)
                    return;
                stopped = scanStopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            try
            {
                if (CrossBluetoothLE.State != BluetoothState.On)
                    return;

                // The box answers after the call has returned to the caller, as a radio would.
                await Task.Yield();
                var box = CrossBluetoothLE.Box;
                if (box != null && Matches(box, scanFilterOptions) && (deviceFilter == null || deviceFilter(box)))
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = box });

                using (var timeout = new CancellationTokenSource())
                using (cancellationToken.Register(() => stopped.TrySetResult(true)))
                {
                    await Task.WhenAny(stopped.Task, Task.Delay(CrossBluetoothLE.ScanTimeout, timeout.Token));
                    timeout.Cancel();
                }
            }
            finally
            {
                lock (gate)
                {
                    if (scanStopped == stopped)
                        scanStopped = null;
                }
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            TaskCompletionSource<bool> stopped;
            lock (gate)
            {
                stopped = scanStopped;
                scanStopped = null;
            }
            stopped?.TrySetResult(true);
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();
            var box = device as ImmobilizerBox;
            if (box == null || box != CrossBluetoothLE.Box || CrossBluetoothLE.State != BluetoothState.On)
                throw new DeviceConnectionException(device.Name, "The device is not in range.");

            box.State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = box });
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is ImmobilizerBox box)
                box.State = DeviceState.Disconnected;
            return Task.CompletedTask;
        }

        private static bool Matches(ImmobilizerBox box, ScanFilterOptions filter)
        {
            if (filter == null)
                return true;
            if (filter.ServiceUuids != null && filter.ServiceUuids.Length > 0 && Array.IndexOf(filter.ServiceUuids, box.ServiceUuid) < 0)
                return false;
            if (filter.DeviceAddresses != null && filter.DeviceAddresses.Length > 0
                && Array.FindIndex(filter.DeviceAddresses, a => NormalizeAddress(a) == NormalizeAddress(box.Address)) < 0)
                return false;
            return true;
        }

        private static string NormalizeAddress(string address)
        {
            return (address ?? "").Replace(":", "").Replace("-", "").ToUpperInvariant();
        }
    }

    internal class Service : IService
    {
        private readonly ImmobilizerBox box;

        public Service(ImmobilizerBox box)
        {
            this.box = box;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            ICharacteristic characteristic = id == box.CharacteristicUuid ? new Characteristic(box) : null;
            return Task.FromResult(characteristic);
        }
    }

    internal class Characteristic : ICharacteristic
    {
        private readonly ImmobilizerBox box;

        public Characteristic(ImmobilizerBox box)
        {
            this.box = box;
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            return Task.FromResult(box.Write(data));
        }
    }
}
