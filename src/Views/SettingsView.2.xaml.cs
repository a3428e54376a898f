using System.Runtime.CompilerServices;

using Galdelin.Valroren.Pro.Core.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    public partial class SettingsView : BaseView<ViewModels.SettingsViewModel>
    {
        /// <summary>
        /// Handler for the hidden tap; it only forwards to SecretTapped.
        /// </summary>
        private void HandleSecretTap()
        {
            SecretTapped();
        }
    }
}
