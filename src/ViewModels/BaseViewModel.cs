/*
 * Base view model that holds the bindable state screens share: refresh and load-more flags, a busy
 * indicator with a progress value, a badge count, and commands for pull-to-refresh and for closing
 * the details page. Each setter ignores a value equal to the current one and raises a change
 * notification otherwise, so bindings update only on real changes. Progress follows IsBusy,
 * because every change to IsBusy resets Progress to 0. For that reason StartProgress sets Progress
 * after IsBusy, and FinishProgress clears IsBusy only after showing the full bar.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class BaseViewModel : NotifyPropertyChangedHandler
    {
        /// <summary>
        /// Nothing in this class assigns this command, so it stays null until it is set from
        /// outside.
        /// </summary>
        public Command PullToRefreshCommand
        {
            get => _pullToRefreshCommand;
            set
            {
                if (Equals(_pullToRefreshCommand, value))
                {
                    return;
                }
                _pullToRefreshCommand = value;
                RaisePropertyChanged(nameof(PullToRefreshCommand));
            }
        }

        private Command _pullToRefreshCommand;
        private Command _closePageCommand;
        public Command ClosePageCommand
        {
            get => _closePageCommand;
            set
            {
                if (Equals(_closePageCommand, value))
                {
                    return;
                }
                _closePageCommand = value;
                RaisePropertyChanged(nameof(ClosePageCommand));
            }
        }

        bool _isLoadingMore;
        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }
        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            set
            {
                if (_isLoadingMore == value)
                    return;

                _isLoadingMore = value;
                RaisePropertyChanged("IsLoadingMore");
            }
        }
        
        public BaseViewModel()
        {
            // Each instance gets its own close command, which asks the app to close the details
            // page.
            ClosePageCommand = new Command(async () => {
                App.Instance.CloseDetailsPage();
            });
        }

        public AppViewModel AppViewModel => App.AppViewModel;
        bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                RaisePropertyChanged("IsBusy");
                // Because of this reset, any Progress value set before IsBusy changes is lost.
                Progress = 0;
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                // Only an exactly equal double is skipped; any other value raises a notification.
                if (_progress == value)
                    return;
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public void StartProgress()
        {
            IsBusy = true;
            // IsBusy goes true first and resets Progress to 0, then Progress jumps to 0.8.
            Progress = 0.8;
        }

        public async Task FinishProgress()
        {
            Progress = 1.0;
            // The 250 ms pause keeps the bar at 1.0 on screen before clearing IsBusy drops
            // Progress back to 0.
            await Task.Delay(250);
            IsBusy = false;
        }

        public string CompanyName => "Galdelin";
        double _progress;
        int _badgeCount;
        public int BadgeCount
        {
            get => _badgeCount;
            set
            {
                if (_badgeCount == value)
                    return;
                _badgeCount = value;
                RaisePropertyChanged("BadgeCount");
            }
        }

        /// <summary>
        /// Both values are read from App on every get, and nothing here raises change notifications
        /// for them.
        /// </summary>
        public bool OfflineMode => App.OfflineMode;
        public bool IsConnected => App.IsConnected;

        /// <summary>
        /// Overrides should call the base method so the user activity update still happens.
        /// </summary>
        public virtual void OnAppearing()
        {
            App.Instance.UpdateUserActivity();
        }
    }
}
