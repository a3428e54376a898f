using System.IO;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Interfaces;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Host
{
    /// <summary>
    /// File writing and Bluetooth permission on this machine, which has no permission prompt.
    /// </summary>
    public class PlatformHelper : IPlatformHelper
    {
        public string WriteFile(string filePath, byte[] bytes)
        {
            File.WriteAllBytes(filePath, bytes);
            return filePath;
        }

        public Task<PermissionStatus> CheckAndRequestBluetoothPermissions() => Task.FromResult(PermissionStatus.Granted);
    }
}
