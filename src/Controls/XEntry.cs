/*
 * Entry with a bindable BorderColor that defaults to Styles.BorderColor, supports two-way binding,
 * and raises PropertyChanged only when the colour actually changes.
 */
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class XEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(XEntry), Styles.BorderColor, BindingMode.TwoWay);

        public Color BorderColor
        {
            get { return (Color) GetValue(BorderColorProperty); }
            set
            {
                if (BorderColor == value)
                    return;
                SetValue(BorderColorProperty, value);
                OnPropertyChanged(nameof(BorderColor));
            }
        }
    }
}
