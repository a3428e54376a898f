/*
 * Shows message details via MessageDetailsViewModel, raising the scroll view's bottom edge by the
 * safe-area inset on devices that report an unsafe area.
 */
using Galdelin.Valroren.Pro.Core.ViewModels;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailsPage : BasePage<MessageDetailsViewModel>
    {
        public MessageDetailsPage()
        {
            // Runs first because it creates ScrollView1 from the XAML, which the margin step below
            // needs.
            InitializeComponent();

            if(App.HasUnsafeArea == true)
            {
                ScrollView1.Margin = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom);
            }
        }
    }
}
