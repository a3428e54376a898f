/*
 * Fetches a file's bytes over HTTP, creating a new HttpClient for each call, and logs any failure.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Returns the bytes at url, or null when the download fails.
        /// </summary>
        public static async Task<byte[]> DownloadFile(string url)
        {
            // Every exception, including the one GetByteArrayAsync throws on a non-success status,
            // becomes null here, so callers check for null instead of catching.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    return await httpClient.GetByteArrayAsync(url);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "FileHelper/DownloadFile", $"url:{url}, ex: {ex}", ex);
                return null;
            }
        }
    }
}
