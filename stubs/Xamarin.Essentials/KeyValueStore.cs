// Stand-in helper for Xamarin.Essentials: the in-memory, thread-safe key/value store behind
// Preferences and SecureStorage (a phone keeps these in SharedPreferences/NSUserDefaults and the
// Keystore/Keychain).
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    internal sealed class KeyValueStore
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool TryGet(string key, out object value)
        {
            lock (gate)
            {
                return values.TryGetValue(key, out value);
            }
        }

        public void Set(string key, object value)
        {
            lock (gate)
            {
                values[key] = value;
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                return values.Remove(key);
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                values.Clear();
            }
        }
    }
}
