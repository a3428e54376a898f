/*
 * Title view that, when App reports an unsafe area, pads its top by the safe-area top inset.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PageTitle : ContentView
    {
        public PageTitle()
        {
            InitializeComponent();
            if (App.HasUnsafeArea == true)
            {
                Padding = new Thickness(0, App.SafeAreaInset.Top, 0, 0);
            }
        }
    }
}
