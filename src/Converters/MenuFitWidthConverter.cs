using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Converters
{
    /// <summary>
    /// Gives a row the width of its list less the parameter, e.g. 360 with "30" gives 330.
    /// </summary>
    public class MenuFitWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value - double.Parse(parameter?.ToString() ?? "0", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
