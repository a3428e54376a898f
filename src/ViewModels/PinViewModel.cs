/*
 * An empty view model for the PIN page.
 */
namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class PinViewModel : BaseViewModel
    {
        public PinViewModel()
        {
        }
    }
}
