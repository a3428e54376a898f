// Stand-in for Xamarin.Essentials.Preferences: the app's plain settings, kept in memory for the
// life of the process. Each sharedName is its own store, as on a phone, so Clear() empties the
// default store only.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string DefaultSharedName = "";

        private static readonly object storesGate = new object();
        private static readonly Dictionary<string, KeyValueStore> stores = new Dictionary<string, KeyValueStore>();

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, DefaultSharedName);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, DefaultSharedName);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, DefaultSharedName);

        public static double Get(string key, double defaultValue) => Read(key, defaultValue, DefaultSharedName);

        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static void Set(string key, string value) => Write(key, value, DefaultSharedName);

        public static void Set(string key, bool value) => Write(key, value, DefaultSharedName);

        public static void Set(string key, int value) => Write(key, value, DefaultSharedName);

        public static void Set(string key, double value) => Write(key, value, DefaultSharedName);

        public static void Set(string key, DateTime value, string sharedName) => Write(key, value, sharedName);

        public static void Remove(string key)
        {
            Store(DefaultSharedName).Remove(CheckKey(key));
        }

        public static void Clear()
        {
            Store(DefaultSharedName).Clear();
        }

        /// <summary>
        /// Test hook: empties every store, the default one and each sharedName.
        /// </summary>
        public static void ClearAll()
        {
            lock (storesGate)
            {
                stores.Clear();
            }
        }

        private static T Read<T>(string key, T defaultValue, string sharedName)
        {
            if (!Store(sharedName).TryGet(CheckKey(key), out object value))
            {
                return defaultValue;
            }

            if (value is T typed)
            {
                return typed;
            }

            // A key written with another type is converted where that makes sense (for example an
            // int read as a double) and otherwise reads as the default.
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        private static void Write(string key, object value, string sharedName)
        {
            // Setting a null string removes the key, so a later Get gives the default again.
            if (value == null)
            {
                Store(sharedName).Remove(CheckKey(key));
                return;
            }

            Store(sharedName).Set(CheckKey(key), value);
        }

        private static string CheckKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return key;
        }

        private static KeyValueStore Store(string sharedName)
        {
            lock (storesGate)
            {
                string name = sharedName ?? DefaultSharedName;
                if (!stores.TryGetValue(name, out KeyValueStore store))
                {
                    store = new KeyValueStore();
                    stores[name] = store;
                }

                return store;
            }
        }
    }
}
