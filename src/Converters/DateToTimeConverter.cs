/*
 * Converts one way only. Anything that is not a DateTimeOffset, including null or a plain
 * DateTime, shows as an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Converters
{
    /// <summary>
    /// Shows the time of day of a DateTimeOffset, e.g. 14:05.
    /// </summary>
    public class DateToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // HH is the 24-hour clock, read from the value's own offset without converting to
            // local time.
            return value is DateTimeOffset date ? date.ToString("HH:mm") : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
