/*
 * Code-behind for a compiled XAML page whose base class is parameterized with EmailViewModel.
 */
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : BasePage<EmailViewModel>
    {
        public EmailPage()
        {
            // Builds the page's controls from its XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
