/*
 * Returns the device's last known location, first asking for when-in-use location permission if it
 * is not already granted. The result is null when permission is refused, when no cached location
 * exists, or when any exception is thrown. The refusal and exception cases are logged through
 * App.Logger.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Galdelin.Valroren.Pro.Core.Enums;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public static class ControlHelper
    {
        public static async Task<Location> GetUserlocation()
        {
            Location currentUserLocation = null;

            try
            {
                var permissionsStatus1 = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (permissionsStatus1 != PermissionStatus.Granted)
                {
                    var permissionsStatus2 = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (permissionsStatus2 != PermissionStatus.Granted)
                    {
                        App.Logger.Log(LogType.Warning, "HomePage.SetUserlocation", $"Location permission status:{permissionsStatus2}");
                        return currentUserLocation;
                    }
                }

                // This reads a cached fix without starting a new location request, so the result
                // may be stale or null.
                currentUserLocation = await Geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception ex)
            {
                // Unable to get location
                App.Logger.LogException("ControlHelper.GetUserlocation", ex);
            }

            return currentUserLocation;
        }
    }
}
