/*
 * Implements a tappable tab item for a bottom bar that shows a text label, an icon glyph and a
 * badge count, and raises Tapped when the tab or its badge is tapped. Text, IconFont and
 * BadgeCount are bindable properties whose change callbacks push values onto the named XAML
 * elements. IsSelected and Index are plain properties backed by fields, and IconText is stored in
 * the icon label itself. Each setter compares the old and new values first, so assigning an equal
 * value raises no PropertyChanged and touches no element.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Galdelin.Valroren.Pro.Core.Helpers;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomTabView : ContentView
    {
        /// <summary>
        /// The change callback runs whenever the stored value changes, including through bindings
        /// that bypass the CLR setter, so it is what keeps TextLabel1 in step with bound values.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BottomTabView), default(string),
    defaultBindingMode: BindingMode.TwoWay,
    propertyChanged: (b, o, n) => TextChanged((BottomTabView)b, (string)n));

        public event EventHandler Tapped;

        private bool _isSelected;

        public BottomTabView()
        {
            InitializeComponent();

            // The tap recognizer sits on the whole view, not just the label, so a tap anywhere on
            // the tab reaches TabSelected.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => TabSelected()),
                NumberOfTapsRequired = 1
            });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                var oldValue = Text;
                var newValue = value;

                // The comparison is ordinal, so strings that differ only in case count as
                // different and are applied.
                if (!string.Equals(oldValue, newValue, StringComparison.Ordinal))
                {
                    SetValue(TextProperty, newValue);

                    // SetValue has already run TextChanged for a changed value, so this writes the
                    // same text to the label a second time.
                    TextLabel1.Text = newValue;

                    OnPropertyChanged();
                }
            }
        }

        private static void TextChanged(BottomTabView tabView, string text)
        {
            tabView.TextLabel1.Text = text;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;

                    OnPropertyChanged();

                    // A selected tab is fully opaque and an unselected one is drawn at half
                    // opacity. Because the field starts false, assigning false first leaves the
                    // XAML opacity untouched.
                    TextLayout1.Opacity = _isSelected ? 1 : 0.5;
                }
            }
        }

        /// <summary>
        ///  Chars to use
        /// </summary>
        public string IconText
        {
            // There is no backing field or bindable property here. The label's own Text is the
            // stored value, so this property cannot be a binding target.
            get => IconLabel1.Text;
            set
            {
                var oldValue = IconText;
                var newValue = value;

                if (!string.Equals(oldValue, newValue, StringComparison.Ordinal))
                {
                    IconLabel1.Text = value;

                    OnPropertyChanged();
                }
            }
        }

        private int _index/* Tab Index */;
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The callback does not run for the default IconFont.Any, so the label keeps its XAML font
        /// family until a different value is set.
        /// </summary>
        public static readonly BindableProperty IconFontProperty = BindableProperty.Create(nameof(IconFont),
            typeof(IconFont), typeof(BottomTabView), IconFont.Any,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) => IconFontChanged((BottomTabView)b, (IconFont)n));

        public IconFont IconFont
        {
            get => (IconFont)GetValue(IconFontProperty);
            set
            {
                var oldValue = IconFont;
                var newValue = value;

                if (oldValue != newValue)
                {
                    SetValue(IconFontProperty, newValue);

                    OnPropertyChanged();
                }
            }
        }

        private static void IconFontChanged(BottomTabView tabView, IconFont iconFont)
        {
            tabView.IconLabel1.FontFamily = FontIconHelper.GetFontFamily(iconFont);
        }

        public static readonly BindableProperty BadgeCountProperty = BindableProperty.Create(nameof(BadgeCount),
            typeof(int), typeof(BottomTabView), 0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) => BadgeCountChanged((BottomTabView)b, (int)n));

        public int BadgeCount
        {
            get => (int)GetValue(BadgeCountProperty);
            set
            {
                var oldValue = BadgeCount;
                var newValue = value;

                if (oldValue != newValue)
                {
                    SetValue(BadgeCountProperty, newValue);

                    OnPropertyChanged();
                }
            }
        }

        private static void BadgeCountChanged(BottomTabView tabView, int badgeCount)
        {
            // Zero or negative counts hide the badge, but its text is still updated. For example,
            // going from 3 to 0 leaves "0" in a hidden badge.
            tabView.Badge1.IsVisible = badgeCount > 0;
            tabView.Badge1.Text = badgeCount.ToString();
        }

        private void TabSelected()
        {
            // Tapped is raised with null EventArgs, so handlers must not read the args.
            Tapped?.Invoke(this, null);
        }

        /// <summary>
        /// A click on the badge raises the same Tapped event as a tap on the tab.
        /// </summary>
        private void Badge1_Clicked(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, null);
        }
    }
}
