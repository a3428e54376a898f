/*
 * Base class that raises PropertyChanged for bound views and reports each change to the app as
 * user activity.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public abstract class NotifyPropertyChangedHandler : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

            // Every raise counts as activity, including ones triggered by background loads.
            App.Instance.UpdateUserActivity();
        }
    }
}
