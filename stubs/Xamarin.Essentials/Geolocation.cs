// Stand-in for Xamarin.Essentials.Geolocation: the phone's last known position, a fixed spot on
// this machine (52.09, 5.12) that the head or a test can move or clear with SetLastKnownLocation.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        private const double DefaultLatitude = 52.09;
        private const double DefaultLongitude = 5.12;

        private static readonly object gate = new object();
        private static Location lastKnownLocation = new Location(DefaultLatitude, DefaultLongitude);

        /// <summary>
        /// Gives a copy of the cached position, or null when none is set.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            lock (gate)
            {
                Location copy = lastKnownLocation == null ? null : new Location(lastKnownLocation.Latitude, lastKnownLocation.Longitude);
                return Task.FromResult(copy);
            }
        }

        /// <summary>
        /// Hook for the head and tests: the position reported from now on; null means the phone
        /// has no cached position.
        /// </summary>
        public static void SetLastKnownLocation(Location location)
        {
            lock (gate)
            {
                lastKnownLocation = location == null ? null : new Location(location.Latitude, location.Longitude);
            }
        }

        /// <summary>
        /// Test hook: back to the fixed default position.
        /// </summary>
        internal static void Reset()
        {
            SetLastKnownLocation(new Location(DefaultLatitude, DefaultLongitude));
        }
    }
}
