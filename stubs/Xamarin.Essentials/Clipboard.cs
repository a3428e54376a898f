// Stand-in for Xamarin.Essentials.Clipboard: the phone's clipboard, held in memory. It keeps the
// last text copied (GetTextAsync reads it back) and records every copy in Copied.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static readonly object gate = new object();
        private static readonly List<string> copied = new List<string>();
        private static string text;

        public static Task SetTextAsync(string text)
        {
            lock (gate)
            {
                Clipboard.text = text;
                copied.Add(text);
            }

            return Task.CompletedTask;
        }

        public static bool HasText
        {
            get
            {
                lock (gate)
                {
                    return !string.IsNullOrEmpty(text);
                }
            }
        }

        public static Task<string> GetTextAsync()
        {
            lock (gate)
            {
                return Task.FromResult(text);
            }
        }

        /// <summary>
        /// Test hook: every text copied so far, oldest first (a copy).
        /// </summary>
        public static List<string> Copied
        {
            get
            {
                lock (gate)
                {
                    return new List<string>(copied);
                }
            }
        }

        /// <summary>
        /// Test hook: empties the clipboard and forgets the recorded copies.
        /// </summary>
        public static void ClearRecorded()
        {
            lock (gate)
            {
                text = null;
                copied.Clear();
            }
        }
    }
}
