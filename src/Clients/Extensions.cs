/*
 * Turns strings into dates and enum values, and formats dates for display. GetDateTimeFromString
 * reads only the fixed day/month/year 24-hour pattern under the invariant culture, logging and
 * returning null on any failure. ToEnum matches names case-insensitively and falls back to the
 * enum's default value for empty or unmatched input.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using System;
using System.Globalization;

namespace Galdelin.Valroren.Pro.Core.Clients
{
    public static class Extensions
    {
        public const string DateFormat = "dd/MM/yyyy HH:mm";
        public static CultureInfo DateCulture = CultureInfo.InvariantCulture;

        public static DateTime? GetDateTimeFromString(this string dateTimeString)
        {
            try
            {
                return DateTime.ParseExact(dateTimeString, DateFormat, DateCulture);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, $"FormatHelper/{nameof(GetDateTimeFromString)}", "unable to format dateTimeString:" + dateTimeString + ". ex:" + ex.ToString());
                return null;
            }
        }

        public static string ToTranslatedDate(this DateTime date)
        {
            // Without a culture argument the month abbreviation follows the current culture, e.g.
            // 5 March gives "05 Mar" under English.
            return date.ToString("dd MMM");
        }

        public static T ToEnum<T>(this string value) where T : struct
        {
            if (string.IsNullOrEmpty(value))
                return default(T);

            if (!Enum.TryParse(value, true, out T result))
                return default(T);

            return result;
        }
    }
}
