/*
 * Progress bar whose AnimatedProgress value, when changed, cancels any running animation and
 * animates Progress to the new value over one second with a sine ease-out.
 */
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class CustomProgressBar : ProgressBar
    {
        /// <summary>
        /// Registered as an attached property owned by ProgressBar with a default of 0.0, so it can
        /// also be set on a plain ProgressBar. The callback runs only when the value changes.
        /// </summary>
        public static BindableProperty AnimatedProgressProperty =
BindableProperty.CreateAttached("AnimatedProgress", typeof(double), typeof(ProgressBar), 0.0, BindingMode.TwoWay, null, (b, o, n) => ProgressBarProgressChanged((ProgressBar)b, (double)n));

        public CustomProgressBar()
        {
            
        }
        public double AnimatedProgress
        {
            get => (double)GetValue(AnimatedProgressProperty);
            set
            {
                if (AnimatedProgress == value)
                {
                    return;
                }
                SetValue(AnimatedProgressProperty, value);
                OnPropertyChanged(nameof(AnimatedProgress));
            }
        }

        private static void ProgressBarProgressChanged(ProgressBar progressBar, double progress)
        {
            progressBar.CancelAnimations();
            progressBar.ProgressTo(progress, 1000U, Easing.SinOut);
        }
    }
}
