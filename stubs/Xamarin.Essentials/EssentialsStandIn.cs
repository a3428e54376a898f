// Test hook of the Xamarin.Essentials stand-in (no counterpart in the real package): puts every
// device stand-in back in its starting state, so a test can begin on a clean phone.
namespace Xamarin.Essentials
{
    public static class EssentialsStandIn
    {
        /// <summary>
        /// Empties Preferences (every sharedName) and SecureStorage; Connectivity back to Internet
        /// with its handlers dropped (call this before creating the next App, which subscribes
        /// again); permissions granted; the default location, screen, version, app name and cache
        /// folder; and forgets what Launcher, PhoneDialer, Clipboard and WebAuthenticator recorded,
        /// including a pending WebAuthenticator.CancelNext.
        /// </summary>
        public static void Reset()
        {
            Preferences.ClearAll();
            SecureStorage.RemoveAll();
            Connectivity.Reset();
            Permissions.Reset();
            Geolocation.Reset();
            DeviceDisplay.Reset();
            VersionTracking.SetCurrentVersion(null);
            AppInfo.SetName(null);
            FileSystem.SetCacheDirectory(null);
            Launcher.ClearRecorded();
            PhoneDialer.ClearRecorded();
            Clipboard.ClearRecorded();
            WebAuthenticator.ClearRecorded();
        }
    }
}
