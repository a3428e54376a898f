using System;
using System.Linq;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Models;

namespace Galdelin.Valroren.Pro.Host
{
    /// <summary>
    /// This machine's push installation: a push token made once per run, and the machine as device.
    /// </summary>
    public class DeviceInstallationService : IDeviceInstallationService
    {
        public string Token { get; } = Guid.NewGuid().ToString("N");

        public string GetDeviceId() => Environment.MachineName;

        public DeviceInstallation GetDeviceInstallation(params string[] tags) => new DeviceInstallation
        {
            InstallationId = GetDeviceId(),
            Platform = "fcm",
            PushChannel = Token,
            Tags = tags.ToList()
        };
    }
}
