using Galdelin.Valroren.Pro.Core.Helpers;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Core.Services
{
    /// <summary>
    /// Finds a unit's tracker over Bluetooth LE, connects to it and writes immobilizer commands.
    /// Discovery and connect events go to the handlers given to the constructor.
    /// </summary>
    public class BluetoothService
    {

        /// <summary>
        /// Platform helper used to request the Bluetooth permissions
        /// </summary>
        private readonly Interfaces.IPlatformHelper _platformHelper =
                   Xamarin.Forms.DependencyService.Get<Interfaces.IPlatformHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);

        /// <summary>
        /// Initiates the bond object of the platform's Bluetooth
        /// </summary>
        private readonly IBluetoothLE _bleObject;

        /// <summary>
        /// Initiates the adapter object to scan, connect, forget and handle devices
        /// </summary>
        private readonly IAdapter _bleAdapter;

        /// <summary>
        /// A globally unique identifier that identifies a particular Bluetooth service or profile
        /// </summary>
        /// <see cref="https://www.bluetooth.com/specifications/assigned-numbers/service-discovery/"/>
        /// <remarks>                     
        ///     https://www.bluetooth.com/specifications/assigned-numbers/16-bit-uuids-for-members/
        ///     https://www.bluetooth.com/specifications/protocol-specifications/ - defined UUID lower UUID
        ///     https://www.bluetooth.com/specifications/assigned-numbers/16-bit-uuids-for-members/
        ///     https://device.report/16bituuids/custom
        ///     https://device.report/ServiceDictionary as 0000WWWW-0000-1000-8000-00805f9ab34b 
        /// </remarks>
        private Guid ServiceUUID => new Guid("DA323430-4E57-490C-8D07-DBFB20E41253");
        /// <summary>
        /// This characteristic is looked up inside the service above. Immobilizer commands are
        /// written to it.
        /// </summary>
        private Guid CharacteristicUUID => new Guid("DA323432-4E57-490C-8D07-DBFB20E41253");
        /// <summary>
        /// Initiates the target object of the platform's Bluetooth
        /// </summary>
        private IDevice? Device { get; set; }


        /// <summary>
        /// Gets the Bluetooth state
        /// Returns the current state of Bluetooth
        /// </summary>
        public BluetoothState Status => _bleObject.State;

        /// <summary>
        /// This is set only through SetUnit, so when it is not null it always has a non-empty
        /// BLEMacAddress.
        /// </summary>
        public Models.Unit? Unit { get; private set; } = null;
        public bool IsBluetoothOff => Status != BluetoothState.On;

        /// <summary>
        /// Exposes the status of scanning
        /// </summary>
        public bool IsScanning => _bleAdapter.IsScanning;

        /// <summary>
        /// This is false while no device has been discovered, because Device is still null.
        /// </summary>
        public bool ConnectedWithUnit => Device?.State == Plugin.BLE.Abstractions.DeviceState.Connected;

        public BluetoothService(EventHandler<DeviceEventArgs> deviceDiscovered, EventHandler<DeviceEventArgs> connectedToDevice)
        {
            _bleObject = CrossBluetoothLE.Current; // Initiates the bond object of the platform's Bluetooth
            _bleAdapter = _bleObject.Adapter; // Initiates the adapter object to scan, connect, forget and handle devices

            // The handlers are added once and never removed, so each instance keeps receiving
            // events from the shared adapter.
            _bleAdapter.DeviceDiscovered += deviceDiscovered;
            _bleAdapter.DeviceConnected += connectedToDevice;
        }

        /// <summary>
        /// Check and Requests Bluetooth Permissions
        /// </summary>
        /// <returns>The <see cref="PermissionStatus"/></returns>
        public async Task<PermissionStatus> CheckAndRequestBluetoothPermissions()
        {
            return await _platformHelper.CheckAndRequestBluetoothPermissions();
        }

        /// <summary>
        /// DisconnectDelegate Device
        /// </summary>
        public async Task DisconnectDevice()
        {
            if (Device != null)
                await _bleAdapter.DisconnectDeviceAsync(Device);
        }

        /// <summary>
        /// OnDeviceDiscovered
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // A device with no name becomes "", which fails the length check below.
            var name = e.Device.Name?.ToUpper() ?? "";
            var macAdress = Unit.BLEMacAddress.Replace(":", string.Empty).ToUpper();
            // The advertised name must end with the last 6 hex digits of the MAC address, ignoring
            // case. For example, "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF", so the name must end
            // in "DDEEFF".
            if (name.Length < 6 || name[^6 /* == name.Length - 6 */..] != macAdress[^6 /* == macAdress.Length - 6 */..]) // Last 6 needs to be the same
                return false;

            // The stop call is not awaited, so more discovery events can still arrive after a
            // match.
            if (IsScanning)
                _bleAdapter.StopScanningForDevicesAsync();

            // Store it for future use if needed
            Device = e.Device;

            return true;
        }

        /// <summary>
        /// A unit without a BLE MAC address is treated like null. It clears Unit and returns false.
        /// </summary>
        public bool SetUnit(Models.Unit? unit)
        {
            if (unit == null || string.IsNullOrEmpty(unit.BLEMacAddress))
            {
                Unit = null;
                return false;
            }
            else
            {
                Unit = unit;
                return true;
            }
        }

        public async Task ConnectToDevice()
        {
            try
            {
                if (Device != null)
                    await _bleAdapter.ConnectToDeviceAsync(Device);
            }
            catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException)
            {
                App.Logger.Log(Enums.LogType.Exception, $"{nameof(BluetoothService)}.{nameof(SetUnit)}.{nameof(IAdapter.ConnectToDeviceAsync)}", $"We could not connect unit ({Unit.UnitCode}) with the app");
            }
            catch (Exception)
            {
                App.Logger.Log(Enums.LogType.Exception, $"{nameof(BluetoothService)}.{nameof(SetUnit)}.{nameof(IAdapter.ConnectToDeviceAsync)}", $"Due to an unexpected error occured, we could not connect with unit ({Unit.UnitCode})");
            }
        }

        public async Task Scan()
        {
            var permissions = await CheckAndRequestBluetoothPermissions();

            // Nothing is scanned without a unit or without granted permission, and the caller gets
            // no signal that this happened.
            if (Unit == null || permissions != PermissionStatus.Granted)
                return;

            // The scan is filtered on both the unit's MAC address and the tracker's service UUID.
            var scanFilterOptions = new ScanFilterOptions
            {
                DeviceAddresses = new[] { Unit.BLEMacAddress },
                ServiceUuids = new[] { ServiceUUID }
            };
            _bleAdapter.ScanMode = ScanMode.Balanced;
            await _bleAdapter.StartScanningForDevicesAsync(scanFilterOptions);

        }

        /// <summary>
        /// Returns false without sending when there is no connected device. Otherwise it returns
        /// the result of the write.
        /// </summary>
        public async Task<bool> SendImmobilizerCommandAsync(bool turnOn)
        {
            if (!ConnectedWithUnit) return false;
            if (Device == null) return false;
            var device = Device;


            // UnitCode must parse as a 32-bit int, or int.Parse throws. The bytes are forced into
            // little-endian order, so code 1 is sent as 01 00 00 00 on any host.
            var unitCodeBytes = BitConverter.GetBytes(int.Parse(Unit.UnitCode));
            if (!BitConverter.IsLittleEndian) unitCodeBytes = unitCodeBytes.Reverse().ToArray();

            // 255 means on and 0 means off. The state is repeated in two consecutive bytes.
            byte immobilizerState = (byte)(turnOn ? 255 : 0);
            byte[] bytes = { (byte)'M', (byte)'2', (byte)'C', 0x0f,
                unitCodeBytes[0],unitCodeBytes[1],unitCodeBytes[2],unitCodeBytes[3],
                0x00,0x00,/*txid*/ 0x20, 0x00, 0x00, immobilizerState, immobilizerState, 0x00,0x00,0x00,/*chksum*/};
            // The checksum adds every byte from 0x0f onward and skips the "M2C" header. The last
            // slot is still 0 at this point, so it adds nothing. The cast keeps the low 8 bits.
            // For example, with unit bytes 0 and turnOn, 15+32+255+255 = 557, and 557 mod 256 =
            // 45.
            var sum = (byte)bytes.Skip(3).Sum(b => b);
            bytes[bytes.Length - 1] = sum;

            var service = await device.GetServiceAsync(ServiceUUID);
            var characteristic = await service.GetCharacteristicAsync(CharacteristicUUID);
            return await characteristic.WriteAsync(bytes);
        }
    }
}
