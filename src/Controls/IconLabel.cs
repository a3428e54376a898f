/*
 * Label that shows a font glyph chosen by name. Setting IconName looks the glyph up through
 * FontIconHelper using the current IconFont. It then writes the glyph into Text, and switches
 * FontFamily when the found icon belongs to another font. Setting IconFont only updates FontFamily
 * and does not redo the name lookup, so Text keeps the earlier glyph.
 */
using System;
using Galdelin.Valroren.Pro.Core.Helpers;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class IconLabel : Label
    {
        #region IconName
        public static readonly BindableProperty IconNameProperty = BindableProperty.Create(
            nameof(IconName),
            typeof(string),
            typeof(IconLabel),
            string.Empty,
            BindingMode.TwoWay, null,
            IconNameChanged);

        public IconLabel()
        {
        }

        public string IconName
        {
            get => (string)GetValue(IconNameProperty);
            set
            {
                if (string.Equals(IconName, value, StringComparison.Ordinal)) return;
                SetValue(IconNameProperty, value);
                OnPropertyChanged();
            }
        }

        #region IconName PropertyChanged

        private static void IconNameChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            IconLabel iconLabel = bindable as IconLabel;
            // Goes through the setter, which returns at once because the bindable value already
            // equals newvalue, so the callback does not recurse.
            iconLabel.IconName = (string)newvalue;
            FontIcon fontIcon = FontIconHelper.GetFontIconByName(iconLabel.IconName, iconLabel.IconFont);
            if (fontIcon != null)
            {
                // If the fonts match, FontFamily is left as IconFont already set it; if no icon is
                // found, Text and FontFamily keep their old values.
                if (fontIcon.IconFont != iconLabel.IconFont)
                {
                    iconLabel.FontFamily = FontIconHelper.GetFontFamily(fontIcon.IconFont);
                }
                iconLabel.Text = fontIcon.IconString;
            }

        }
        #endregion
        #endregion

        #region IconFont

        public static readonly BindableProperty IconFontProperty = BindableProperty.Create(
                    nameof(IconFont),
                    typeof(IconFont),
                    typeof(IconLabel),
                    default(IconFont),
                    BindingMode.TwoWay, null,
                    (b, o, n) => { IconFontChanged((IconLabel)b, (IconFont)n); });

        public IconFont IconFont
        {
            get => (IconFont)GetValue(IconFontProperty);
            set
            {
                if (IconFont == value) return;
                SetValue(IconFontProperty, value);
                if (value != IconFont.Any)
                {
                    FontFamily = FontIconHelper.GetFontFamily(value);
                }
                OnPropertyChanged();
            }
        }

        #region IconFont PropertyChanged
        private static void IconFontChanged(IconLabel iconLabel, IconFont iconFont)
        {
            // Runs on every change made through SetValue, Any included, so it also covers bindings
            // that never pass through the IconFont setter.
            iconLabel.FontFamily = FontIconHelper.GetFontFamily(iconFont);
        }
        #endregion
        #endregion
    }
}
