// Stand-in for Xamarin.Essentials.FileSystem: the app's cache folder, a folder under this
// machine's temp directory, created when first asked for.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static readonly object gate = new object();
        private static string cacheDirectory = DefaultCacheDirectory();

        public static string CacheDirectory
        {
            get
            {
                lock (gate)
                {
                    Directory.CreateDirectory(cacheDirectory);
                    return cacheDirectory;
                }
            }
        }

        /// <summary>
        /// Hook for the head and tests: the folder CacheDirectory gives from now on (created when
        /// asked for); null goes back to the default under the temp directory.
        /// </summary>
        public static void SetCacheDirectory(string path)
        {
            lock (gate)
            {
                cacheDirectory = path == null ? DefaultCacheDirectory() : Path.GetFullPath(path);
            }
        }

        private static string DefaultCacheDirectory()
        {
            return Path.Combine(Path.GetTempPath(), "Xamarin.Essentials.StandIn", "cache");
        }
    }
}
