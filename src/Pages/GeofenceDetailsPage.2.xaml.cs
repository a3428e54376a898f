using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class GeofenceDetailsPage : BasePage<GeofenceDetailsViewModel>
    {
    }
}
