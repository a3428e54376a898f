using Galdelin.Valroren.Pro.Core.Helpers;
using System;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Views
{
    /// <summary>
    /// A tab of CustomTabPage. The page sets Index and shows the view; the tab bar shows its
    /// IconText, Title and BadgeCount, and the badge follows the view model's BadgeCount.
    /// </summary>
    public class BaseView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseView));
        public static readonly BindableProperty BadgeCountProperty = BindableProperty.Create(nameof(BadgeCount), typeof(int), typeof(BaseView), 0);

        DateTime? LastTap = null;
        byte NumberOfTaps = 0;

        public BaseView()
        {
            SetBinding(BadgeCountProperty, new Binding("BadgeCount"));
        }

        public int Index { get; set; }
        public string IconText { get; set; }
        public IconFont IconFont { get; set; }
        public bool Offline { get; set; }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public int BadgeCount
        {
            get => (int)GetValue(BadgeCountProperty);
            set => SetValue(BadgeCountProperty, value);
        }

        /// <summary>
        /// Called by CustomTabPage each time the view is shown. The views call their view model's
        /// OnAppearing themselves.
        /// </summary>
        public virtual void OnAppearing()
        {
            App.Logger.LogView(this.ToString());
        }

        /// <summary>
        /// A view cannot read the safe area itself; the hosting page computes it.
        /// </summary>
        public Thickness SafeAreaInset => App.SafeAreaInset;

        public Thickness SetSafeAreaTop(Thickness thickness)
        {
            if (App.HasUnsafeArea == true)
                return new Thickness(thickness.Left, thickness.Top + SafeAreaInset.Top, thickness.Right, thickness.Bottom);
            else
                return thickness;
        }

        /// <summary>
        /// The hidden 8-tap gesture, counted as on BasePage.
        /// </summary>
        public void SecretTapped()
        {
            if (Pages.BasePage.CountSecretTap(ref LastTap, ref NumberOfTaps) is bool opened)
                SecretOpened?.Invoke(null, opened);
        }

        public event EventHandler<bool> SecretOpened;
    }

    public class BaseView<TViewModel> : BaseView
    {
        TViewModel viewModel;

        /// <summary>
        /// BindingContext is cast on first access and cached, as on BasePage.
        /// </summary>
        public TViewModel ViewModel => viewModel ?? (viewModel = (TViewModel)BindingContext);
    }
}
