using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class ExtensionHelper
    {
        /// <summary>
        /// A missing key or a value that is not a whole number gives -1.
        /// </summary>
        public static int GetInt(this Dictionary<string, string> data, string key)
        {
            return data.TryGetValue(key, out string value) && int.TryParse(value, out int result) ? result : -1;
        }

        /// <summary>
        /// Gives the "lat,lng" form the Directions API takes, e.g. "52.1, 5.1" becomes "52.1,5.1".
        /// </summary>
        public static string FormatGPS(this string gps)
        {
            return gps?.Replace(" ", string.Empty);
        }

        /// <summary>
        /// A random number from min up to, but not including, max.
        /// </summary>
        public static double NextDouble(this Random random, double min, double max)
        {
            return min + random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Lower case without any whitespace, so "code 9" finds "Code90"; null gives an empty
        /// string.
        /// </summary>
        public static string NormalizeForSearch(this string text)
        {
            return new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
        }

        /// <summary>
        /// Takes the date from newDate and keeps the time of day of current.
        /// </summary>
        public static DateTime ChangeDate(this DateTime current, DateTime newDate)
        {
            return newDate.Date.Add(current.TimeOfDay);
        }

        /// <summary>
        /// Keeps the date of current and replaces its time of day.
        /// </summary>
        public static DateTime ChangeTime(this DateTime current, TimeSpan time)
        {
            return current.Date.Add(time);
        }
    }
}
