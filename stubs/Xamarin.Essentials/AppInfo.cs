// Stand-in for Xamarin.Essentials.AppInfo: the installed app's name as the phone shows it.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private const string DefaultName = "Valroren Pro";

        private static volatile string name = DefaultName;

        public static string Name => name;

        /// <summary>
        /// Hook for the head: the app name reported from now on; null goes back to the default.
        /// </summary>
        public static void SetName(string appName)
        {
            name = appName ?? DefaultName;
        }
    }
}
