/*
 * Circular buttons that show font glyphs. RoundButton keeps itself square with a corner radius of
 * half the side, set either through the bindable Size or through the plain SetSize method. It
 * resolves IconName to a glyph and font family through FontIconHelper. IconFont here is an
 * ordinary property, not a bindable one, and changing it only updates FontFamily. The subclasses
 * apply a style from the application resources and, in some cases, a fixed size or icon.
 */
using System;
using Galdelin.Valroren.Pro.Core.Helpers;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class RoundButton : Button
    {
        public RoundButton()
        {
            FontSize = 20;
            Padding = 0;
        }

        /// <summary>
        /// Sets the dimensions without touching Size; integer division gives a size of 41 a
        /// CornerRadius of 20.
        /// </summary>
        public void SetSize(int size)
        {
            HeightRequest = size;
            WidthRequest = size;
            CornerRadius = size / 2;
        }

        #region Size
        /// <summary>
        /// The 40.0 default never reaches OnSizeChanged, so the 40-unit circle of IconButton and
        /// IconButtonInverted comes from their own SetSize(40) calls.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size),
            typeof(double),
            typeof(RoundButton),
            40.0,
            BindingMode.TwoWay, null,
            OnSizeChanged);

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set
            {
                if (Size == value) return;
                SetValue(SizeProperty, value);
                OnPropertyChanged();
            }
        }

        #region PropertyChanged
        static void OnSizeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var roundButton = bindable as RoundButton;
            var size = (double)newvalue;
            roundButton.HeightRequest = size;
            roundButton.WidthRequest = size;
            // Size is truncated before halving: 45.6 becomes 45, giving a CornerRadius of 22.
            roundButton.CornerRadius = (int)size / 2;
        }
        #endregion
        #endregion

        #region IconName
        public static readonly BindableProperty IconNameProperty = BindableProperty.Create(
            nameof(IconName),
            typeof(string),
            typeof(RoundButton),
            string.Empty,
            BindingMode.TwoWay, null,
            IconNameChanged);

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

            RoundButton roundButton = bindable as RoundButton;
            // Re-enters the setter, which stops at its equality check because the value is already
            // stored.
            roundButton.IconName = (string)newvalue;
            FontIcon fontIcon = FontIconHelper.GetFontIconByName(roundButton.IconName, roundButton.IconFont);
            if (fontIcon != null)
            {
                // FontFamily only changes when the found icon lives in another font; with no
                // match, Text stays as it was.
                if (fontIcon.IconFont != roundButton.IconFont)
                {
                    roundButton.FontFamily = FontIconHelper.GetFontFamily(fontIcon.IconFont);
                }
                roundButton.Text = fontIcon.IconString;
            }

        }
        #endregion
        #endregion

        #region IconFont

        /// <summary>
        /// Backing field for a non-bindable IconFont, so it cannot be a binding target and starts
        /// at the enum's default value.
        /// </summary>
        private IconFont _iconFont;

        public IconFont IconFont
        {
            get => _iconFont;
            set
            {
                if (_iconFont == value) return;
                _iconFont = value;
                OnPropertyChanged();
                // Any leaves FontFamily unchanged.
                if (_iconFont != IconFont.Any)
                {
                    FontFamily = FontIconHelper.GetFontFamily(_iconFont);
                }
            }
        }

        #endregion
    }

    public class IconButton : RoundButton
    {
        public IconButton()
        {
            Style = (Style)Application.Current.Resources["IconButton"];
            SetSize(40);
        }
    }

    public class IconButtonInverted : RoundButton
    {
        public IconButtonInverted()
        {
            Style = (Style)Application.Current.Resources["IconButtonInverted"];
            SetSize(40);
        }
    }

    /// <summary>
    /// No SetSize call here, so size and corner radius come only from the style or from callers.
    /// </summary>
    public class IconButtonSquare : RoundButton
    {
        public IconButtonSquare()
        {
            Style = (Style)Application.Current.Resources["IconButtonSquare"];
        }
    }

    public class CloseButton : RoundButton
    {
        public CloseButton()
        {
            Style = (Style)Application.Current.Resources["CloseButton"];
            // Triggers the glyph lookup with whatever IconFont is in place at this point, since
            // this constructor does not set one.
            IconName = "close";
        }
    }

    public class CloseButtonBottom : RoundButton
    {
        public CloseButtonBottom()
        {
            Style = (Style)Application.Current.Resources["CloseButtonBottom"];
            // Sets the font and the glyph Text directly, skipping the name lookup.
            IconFont = IconFont.FontAwesome5FreeSolid900;
            Text = "\uF078";
        }
    }
}
