/*
 * Draws one horizontal bar split into coloured segments, one per StackItem, inside a bordered
 * grid. A translucent red marker at the right end covers the part of the total that goes above
 * MaxValue. Setting MaxValue or assigning a new StackItems list fires the bindable property
 * callbacks, which call LoadStacks to clear and rebuild the segments. Segment widths are scaled
 * against the WidthRequest fixed from the screen width in the constructor, not against the width
 * the layout finally gives the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public partial class StackedBarChart : Grid
    {
        /// <summary>
        /// Row of StackView segments, and the only content that LoadStacks clears and rebuilds.
        /// </summary>
        private readonly Xamarin.Forms.StackLayout stacksLayout;
        /// <summary>
        /// The over-limit marker sits in the same grid cell as the segment row and is added after
        /// it, so it is drawn on top; End alignment pins it to the right edge of the bar.
        /// </summary>
        private readonly Xamarin.Forms.Grid exceededLayout;
        /// <summary>
        /// LoadStacks subtracts padding and margin from the width once for each side.
        /// </summary>
        private const int padding = 1;
        private const int margin = 1;

        public StackedBarChart()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            ColumnSpacing = 0;
            // Screen width in device-independent units minus 44; LoadStacks divides this value
            // among the segments, so it is the width the bar is scaled to.
            WidthRequest = ScreenWidth() - 44;
            BackgroundColor = Styles.BorderColor;
            Padding = padding;

            stacksLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = margin
            };

            Children.Add(stacksLayout);
            
            // An opacity below 1 keeps the segments under the marker visible.
            exceededLayout = new Grid
            {
                BackgroundColor = Styles.Red,
                HorizontalOptions = LayoutOptions.End,
                Margin = -1,
                Opacity = 0.7,
            };

            Children.Add(exceededLayout);
        }

        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(
            nameof(MaxValue), typeof(double), typeof(StackedBarChart), 0d, BindingMode.TwoWay, null,
            (bindable, oldvalue, newvalue) =>
            {
                // This callback runs whether the value came from the setter or from a binding, so
                // any change to the limit rebuilds the bar.
                var stackedBar = bindable as StackedBarChart;
                stackedBar.LoadStacks();
            });

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set
            {
                if (MaxValue == value)
                    return;
                SetValue(MaxValueProperty, value);
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        public static readonly BindableProperty StackItemsProperty = BindableProperty.Create(
            nameof(StackItems), typeof(List<StackItem>), typeof(StackedBarChart), null, BindingMode.TwoWay, null,
            (bindable, oldvalue, newvalue) =>
            {
                var stackedBar = bindable as StackedBarChart;
                stackedBar.LoadStacks();
            });

        public List<StackItem> StackItems
        {
            get { return (List<StackItem>) GetValue(StackItemsProperty); }
            set
            {
                // The check compares references, so adding or editing items inside the same list
                // does not rebuild the bar; assign a new list instead.
                if (StackItems == value)
                    return;
                SetValue(StackItemsProperty, value);
                OnPropertyChanged(nameof(StackItems));
            }
        }

        /// <summary>
        /// One bar per item, scaled so that the larger of the total and MaxValue fills the width;
        /// the part of the total above MaxValue is covered by the over-limit marker.
        /// </summary>
        private void LoadStacks()
        {
            // Segments are cleared before the null check, so setting StackItems to null leaves an
            // empty bar.
            stacksLayout.Children.Clear();
            if (StackItems == null)
                return;

            var total = StackItems.Sum(b => b.Value);
            // The larger of total and MaxValue fills the inner width, and the floor of 1 prevents
            // division by zero. Example: WidthRequest 304, total 150, MaxValue 100 gives factor
            // (304 - 4) / 150 = 2, segments filling 300 and a marker 100 wide; with total 60 the
            // factor is 3 and the segments fill 180.
            var factor = (WidthRequest - 2 * (padding + margin)) / Math.Max(Math.Max(total, MaxValue), 1);
            foreach (var item in StackItems)
                stacksLayout.Children.Add(new StackView { Color = item.Color, Value = (int)item.Value, Name = item.Name, WidthRequest = item.Value * factor });

            // With MaxValue at 0 or below, no marker is shown even though the segments are scaled
            // to the total.
            exceededLayout.IsVisible = MaxValue > 0 && total > MaxValue;
            exceededLayout.WidthRequest = Math.Max(total - MaxValue, 0) * factor;
        }

        private async void AnimateStack()
        {
            var totalValue = StackItems.Sum(b => b.Value);
            var factor = WidthRequest / totalValue;
            double previousX = 0;
            foreach (var child in Children)
            {
                var stack = (StackView) child;
                await stack.TranslateTo(stack.Value * factor - WidthRequest + previousX, 0);
                previousX += stack.Value * factor;
            }
        }

        /// <summary>
        /// Converts pixels to device-independent units, for example 1080 px at density 3 gives 360.
        /// </summary>
        private double ScreenWidth()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            return mainDisplayInfo.Width / mainDisplayInfo.Density;
        }
    }

    /// <summary>
    /// Plain data with no change notification; editing an item after it is loaded does not redraw
    /// its segment.
    /// </summary>
    public class StackItem
    {
        public double Value { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// Coloured box that carries its item's truncated value and name; each setter raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class StackView : BoxView
    {
        private int _value;
        private string _name;

        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

}
