/*
 * Declares an empty view model for the app update screen.
 */
namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class UpdateAppViewModel : BaseViewModel
    {
        public UpdateAppViewModel()
        {
        }
    }
}
