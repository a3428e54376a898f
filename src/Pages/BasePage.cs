using Galdelin.Valroren.Pro.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class BasePage : ContentPage
    {
        DateTime? LastTap = null;
        byte NumberOfTaps = 0;
        /// <summary>
        /// The check below tests for 7 before incrementing, so the eighth tap opens the secret.
        /// </summary>
        private const int NumberOfTapsRequired = 8;
        private const int ToleranceInMs = 1000;

        /// <summary>
        /// The view model's OnAppearing runs before the page is set as active.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Logger.LogView(this.ToString());

            if (BindingContext is BaseViewModel vm)
                vm.OnAppearing();

            App.Instance.SetActivePage(this);
        }
        public void InitNavigation()
        {
            if (BindingContext is BaseViewModel vm)
            {
            }

        }
        public Thickness SafeAreaInset
        {
            get
            {
                SetSafeAreaInset();
                return App.SafeAreaInset;
            }
        }


        /// <summary>
        /// On iOS the page's safe-area insets replace App.SafeAreaInset; elsewhere the inset the
        /// head passed to App is kept. Any inset at the top or bottom counts as an unsafe area.
        /// </summary>
        public void SetSafeAreaInset()
        {
            if (Device.RuntimePlatform == Device.iOS)
                App.SafeAreaInset = On<iOS>().SafeAreaInsets();

            App.HasUnsafeArea = App.SafeAreaInset.Top > 0 || App.SafeAreaInset.Bottom > 0;
        }

        public Thickness SetSafeAreaTop(Thickness thickness)
        {
            // The inset is computed once, the first time it is needed. After that the cached flag
            // is used.
            if (App.HasUnsafeArea == null) SetSafeAreaInset();

            if (App.HasUnsafeArea == true)
                return new Thickness(thickness.Left, thickness.Top + SafeAreaInset.Top, thickness.Right, thickness.Bottom);
            else
                return thickness;
        }
        public void SecretTapped()
        {
            if (CountSecretTap(ref LastTap, ref NumberOfTaps) is bool opened)
                SecretOpened?.Invoke(null, opened);
        }

        /// <summary>
        /// Counts one tap of the hidden gesture, for a page or a tab's view: true when it opens the
        /// secret, false for a late tap, null while counting.
        /// </summary>
        internal static bool? CountSecretTap(ref DateTime? lastTap, ref byte numberOfTaps)
        {
            // Each tap must come less than ToleranceInMs after the previous one. The first tap
            // always counts.
            if (lastTap == null || (DateTime.UtcNow - (DateTime)lastTap).TotalMilliseconds < ToleranceInMs)
            {
                if (numberOfTaps == 7)
                {
                    numberOfTaps = 0;
                    lastTap = null;
                    return true;
                }
                numberOfTaps++;
                lastTap = DateTime.UtcNow;
                return null;
            }
            else
            {
                // A late tap reports false and starts a new count at 1.
                numberOfTaps = 1;
                lastTap = DateTime.UtcNow;
                return false;
            }
        }
        public event EventHandler<bool> SecretOpened;
    }
    public class BasePage<TViewModel> : BasePage
    {
        TViewModel viewModel;
        /// <summary>
        /// BindingContext is cast on first access and cached, so later BindingContext changes are
        /// not seen here.
        /// </summary>
        public TViewModel ViewModel => viewModel ?? (viewModel = (TViewModel)BindingContext);
    }
}
