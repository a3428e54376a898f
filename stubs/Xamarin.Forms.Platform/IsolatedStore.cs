// Stands in for the phone's per-app isolated storage (IIsolatedStorageFile, which Xamarin.Forms
// uses to cache downloaded images): a folder under the temp directory.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    /// <summary>
    /// Maps paths into one fixed temp folder that outlives the process; opening a file creates
    /// missing parent folders, where IsolatedStorage throws instead.
    /// </summary>
    internal sealed class IsolatedStore : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "Xamarin.Forms.Platform.Headless", "IsolatedStorage");

        static string Full(string path) => Path.Combine(root, path ?? "");

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
