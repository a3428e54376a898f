// Stand-in for Xamarin.Essentials.ConnectivityChangedEventArgs: what Connectivity.ConnectivityChanged
// hands its handlers.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds only NetworkAccess, unlike the real class, which also exposes ConnectionProfiles.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }

        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}";
    }
}
