/*
 * Round radio-button view whose inner frame is sized from the bindable Size property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class RadioButton : ContentView
    {
        public RadioButton()
        {
            InitializeComponent();
        }

        #region Size
        /// <summary>
        /// The 20.0 default does not run OnSizeChanged, so the frame keeps its XAML size until Size
        /// is first set to another value.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size),
            typeof(double),
            typeof(RadioButton),
            20.0,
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
            // Returns quietly if bindable is not a RadioButton or its frame has not been created
            // yet.
            var radioButtonFrame = (bindable as RadioButton)?.RadioButtonFrame;
            if (radioButtonFrame == null) return;
            var size = (double)newvalue;
            radioButtonFrame.HeightRequest = size;
            radioButtonFrame.WidthRequest = size;
            // Halving the truncated size makes the frame a circle: Size 25.0 gives CornerRadius
            // 12.
            radioButtonFrame.CornerRadius = (int)size / 2;
        }
        #endregion
        #endregion
    }
}
