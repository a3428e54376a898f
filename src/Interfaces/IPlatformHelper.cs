/*
 * Declares platform-specific services for writing bytes to a file path and checking and requesting
 * Bluetooth permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Core.Interfaces
{
    public interface IPlatformHelper
    {
        string WriteFile(string filePath, byte[] bytes);

        Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
    }
}
