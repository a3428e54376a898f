// Stand-in for Xamarin.Essentials.VersionTracking: the installed app's version. It is "2.3.0":
// three parts, so the app's update check can add ".1" and still parse it as a Version, and it
// sorts after "1.1.1.1.1" in the string comparison the check falls back to (UpdateAppTests).
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string DefaultVersion = "2.3.0";

        private static volatile string currentVersion = DefaultVersion;

        public static string CurrentVersion => currentVersion;

        /// <summary>
        /// Hook for the head and tests: the installed version reported from now on; null goes back
        /// to the default.
        /// </summary>
        public static void SetCurrentVersion(string version)
        {
            currentVersion = version ?? DefaultVersion;
        }
    }
}
