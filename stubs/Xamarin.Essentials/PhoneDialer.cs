// Stand-in for Xamarin.Essentials.PhoneDialer: opening the phone's dialer. Nothing is dialled on
// this machine; each number is recorded in Dialed for the head and tests to read.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        private static readonly object gate = new object();
        private static readonly List<string> dialed = new List<string>();

        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            lock (gate)
            {
                dialed.Add(number);
            }
        }

        /// <summary>
        /// Test hook: the numbers the dialer was opened with so far, oldest first (a copy).
        /// </summary>
        public static List<string> Dialed
        {
            get
            {
                lock (gate)
                {
                    return new List<string>(dialed);
                }
            }
        }

        /// <summary>
        /// Test hook: forgets the recorded numbers.
        /// </summary>
        public static void ClearRecorded()
        {
            lock (gate)
            {
                dialed.Clear();
            }
        }
    }
}
