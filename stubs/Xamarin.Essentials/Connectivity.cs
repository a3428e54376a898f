// Stand-in for Xamarin.Essentials.Connectivity: the phone's network state. It reports Internet
// until the head or a test changes it with SetNetworkAccess.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        private static readonly object gate = new object();
        private static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (gate)
                {
                    return networkAccess;
                }
            }
        }

        /// <summary>
        /// Hook for the head and tests: sets the network access and, when it changes, raises
        /// ConnectivityChanged. As on a phone the event arrives on the main thread: it is posted
        /// to the main-thread loop when called from another thread, and raised at once when called
        /// on the main thread or when no platform has been started (Device.PlatformServices unset).
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            lock (gate)
            {
                if (networkAccess == access)
                {
                    return;
                }

                networkAccess = access;
            }

            var args = new ConnectivityChangedEventArgs(access);
            if (IsInvokeRequired())
            {
                Device.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, args));
            }
            else
            {
                ConnectivityChanged?.Invoke(null, args);
            }
        }

        /// <summary>
        /// Test hook: back to Internet without raising the event, and drops every handler.
        /// </summary>
        internal static void Reset()
        {
            lock (gate)
            {
                networkAccess = NetworkAccess.Internet;
            }

            ConnectivityChanged = null;
        }

        private static bool IsInvokeRequired()
        {
            try
            {
                return Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // No platform services yet: there is no main-thread loop to post to.
                return false;
            }
        }
    }
}
