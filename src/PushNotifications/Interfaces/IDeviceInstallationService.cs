using Galdelin.Valroren.Pro.Core.PushNotifications.Models;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces
{
    /// <summary>
    /// Provided by the platform head, which registers it in ServiceContainer.
    /// </summary>
    public interface IDeviceInstallationService
    {
        string Token { get; }
        string GetDeviceId();
        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
