// Stand-in for Xamarin.Essentials.SecureStorage: the app's secrets (tokens, PIN, push cache),
// kept in memory for the life of the process instead of the Keystore/Keychain.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly KeyValueStore store = new KeyValueStore();

        /// <summary>
        /// Gives null when nothing is stored under the key.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return Task.FromException<string>(new ArgumentNullException(nameof(key)));
            }

            return Task.FromResult(store.TryGet(key, out object value) ? (string)value : null);
        }

        /// <summary>
        /// As on a phone, a null value is refused.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return Task.FromException(new ArgumentNullException(nameof(key)));
            }

            if (value == null)
            {
                return Task.FromException(new ArgumentNullException(nameof(value)));
            }

            store.Set(key, value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the key was there.
        /// </summary>
        public static bool Remove(string key)
        {
            return store.Remove(key);
        }

        public static void RemoveAll()
        {
            store.Clear();
        }
    }
}
