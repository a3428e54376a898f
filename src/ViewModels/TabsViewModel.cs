/*
 * Keeps bound views in step with offline mode and connection state: the constructor subscribes to
 * two App events, and each handler raises PropertyChanged for OfflineMode or IsConnected so
 * bindings re-read them.
 */
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class TabsViewModel : BaseViewModel
    {
        public TabsViewModel()
        {
            App.ChangeOfflineMode += RaiseChangeOfflineMode;
            App.ChangeIsConnected += RaiseChangeIsConnected;
        }

        protected virtual void RaiseChangeOfflineMode(object sender, ChangeOfflineModeArgs e)
        {
            this.RaisePropertyChanged(nameof(this.OfflineMode));
        }

        /// <summary>
        /// The event args are not read; only the property change is signalled.
        /// </summary>
        protected virtual void RaiseChangeIsConnected(object sender, ChangeOfflineModeArgs e)
        {
            this.RaisePropertyChanged(nameof(this.IsConnected));
        }
    }
}
