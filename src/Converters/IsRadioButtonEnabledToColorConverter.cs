using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Converters
{
    /// <summary>
    /// Fills a selected radio button with the button colour and leaves others clear.
    /// </summary>
    public class IsRadioButtonEnabledToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Styles.ButtonColor : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
