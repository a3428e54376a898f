// Stand-in for Xamarin.Essentials.Launcher: opening a link in another app. Nothing is opened on
// this machine; each link is recorded in Opened for the head and tests to read.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        private static readonly object gate = new object();
        private static readonly List<string> opened = new List<string>();

        /// <summary>
        /// As on a phone the text must be an absolute URI ("https://...", "mailto:...");
        /// anything else (a bare phone number, say) fails with UriFormatException and is not
        /// recorded.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                return Task.FromException(new ArgumentNullException(nameof(uri)));
            }

            try
            {
                _ = new Uri(uri);
            }
            catch (UriFormatException ex)
            {
                return Task.FromException(ex);
            }

            lock (gate)
            {
                opened.Add(uri);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Test hook: the links opened so far, oldest first (a copy).
        /// </summary>
        public static List<string> Opened
        {
            get
            {
                lock (gate)
                {
                    return new List<string>(opened);
                }
            }
        }

        /// <summary>
        /// Test hook: forgets the recorded links.
        /// </summary>
        public static void ClearRecorded()
        {
            lock (gate)
            {
                opened.Clear();
            }
        }
    }
}
