/*
 * Tappable view for one tab that passes the TabItem in its binding context to that item's
 * TabSelected callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace Galdelin.Valroren.Pro.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabView : ContentView
    {
        private TabItem tabItem;

        public TabView()
        {
            InitializeComponent();
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(TabSelected),
                NumberOfTapsRequired = 1,
            });
        }

        private void TabSelected()
        {
            // The item is read from BindingContext on the first tap and kept, so later taps reuse
            // it even if the context changes.
            if (tabItem == null)
                tabItem = (TabItem) BindingContext;
            tabItem.TabSelected(tabItem);
        }
    }
}
