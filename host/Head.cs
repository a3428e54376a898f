using System;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Services;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace Galdelin.Valroren.Pro.Host
{
    /// <summary>
    /// Joins the app to this machine as a phone head does: the platform, the servers the app calls,
    /// the services a head registers, then the app itself.
    /// </summary>
    public static class Head
    {
        public static WebApplication Servers { get; private set; }

        /// <summary>
        /// Starts the servers stand-in on a free loopback port (once; dataFolder null means the demo
        /// workbook) and points the app's settings at it.
        /// </summary>
        public static async Task<string> StartServers(string dataFolder = null)
        {
            if (Servers == null)
            {
                var args = dataFolder == null
                    ? new[] { "--urls", "http://127.0.0.1:0" }
                    : new[] { "--urls", "http://127.0.0.1:0", "--data", dataFolder };
                Servers = global::Servers.StandInServers.Create(args);
                await Servers.StartAsync();
            }

            var url = Servers.Urls.First().TrimEnd('/');
            foreach (var name in new[] { "VALROREN_SHEETS_URL", "VALROREN_COMPANY_URL", "VALROREN_API_URL", "VALROREN_AUTH_URL" })
            {
                Environment.SetEnvironmentVariable(name, url);
            }

            return url;
        }

        /// <summary>
        /// Inits the platform, registers the head's services and starts a new App; returns once its
        /// first page has appeared.
        /// </summary>
        public static App StartApp()
        {
            Platform.Init();
            ServiceContainer.Register<IDeviceInstallationService>(() => new DeviceInstallationService());
            DependencyService.Register<IPlatformHelper, PlatformHelper>();
            return Platform.Start(() => new App());
        }
    }
}
