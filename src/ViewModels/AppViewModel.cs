using System;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    /// <summary>
    /// Exposes app mode, connectivity, company and version for binding; connectivity values are
    /// read through from App and refreshed by its change events.
    /// </summary>
    public class AppViewModel : NotifyPropertyChangedHandler
    {
        #region Properties

        /// <summary>
        /// App mode.
        /// </summary>
        public AppMode Mode
        {
            get => mode;
            private set
            {
                if (mode == value)
                    return;

                mode = value;

                // Both derived properties read Mode, so they are raised on every real change; an
                // equal value returns early and raises nothing.
                RaisePropertyChanged(nameof(IsAppModeVisible));
                RaisePropertyChanged(nameof(IsDemoMode));
                RaisePropertyChanged(nameof(Mode));
            }
        }
        private AppMode mode;

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command to go to the app login page.
        /// </summary>
        public Command LoginPageCommand
        {
            get
            {
                return new Command(() =>
                {
                    GoToLoginPage();
                });
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public AppViewModel()
        {
            // Handlers are attached in the constructor and never detached, so App keeps every
            // instance alive.
            App.ChangeOfflineMode += ChangeOfflineMode;
            App.ChangeIsConnected += ChangeIsConnected;
        }

        /// <summary>
        /// Change OfflineMode
        /// </summary>
        private void ChangeOfflineMode(object sender, ChangeOfflineModeArgs e)
        {
            RaisePropertyChanged(nameof(OfflineMode));
        }

        /// <summary>
        /// Change IsConnected
        /// </summary>
        private void ChangeIsConnected(object sender, ChangeOfflineModeArgs e)
        {
            RaisePropertyChanged(nameof(IsConnected));
        }

        /// <summary>
        /// Sets the app mode.
        /// </summary>
        /// <param name="mode">App mode.</param>
        public void SetMode(AppMode mode)
        {
            // Assigning Mode first raises IsAppModeVisible and IsDemoMode before the text and
            // colour below change, so bindings briefly see the new mode with the old colour.
            this.Mode = mode;

            ModeText = mode.ToString();

            // Modes not listed here leave Color unchanged from the previous call.
            switch (mode)
            {
                case AppMode.Demo:
                    this.Color = Styles.Green;
                    break;
                case AppMode.Pre:
                case AppMode.Test:
                case AppMode.Dev:
                    this.Color = Styles.Red;
                    break;
                case AppMode.Prod:
                    this.Color = Styles.TextColor;
                    break;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the app mode is hidden.
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
        public bool IsAppModeHidden
        {
            get { return isAppModeHidden; }
            set
            {
                if (isAppModeHidden == value)
                    return;

                isAppModeHidden = value;

                RaisePropertyChanged(nameof(IsAppModeVisible));
                RaisePropertyChanged(nameof(IsAppModeHidden));
            }
        }
        private bool isAppModeHidden;

        /// <summary>
        /// Gets a value indicating whether the app mode is visible in the UI.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool IsAppModeVisible
        {
            // Prod never shows the mode label, whatever IsAppModeHidden holds.
            get { return Mode != AppMode.Prod && !IsAppModeHidden; }
        }

        /// <summary>
        /// Gets or sets the color to display in the app mode text.
        /// </summary>
        /// <value>The color to display in the app mode text.</value>
        public Color Color
        {
            get { return color; }
            set
            {
                if (color == value)
                    return;

                color = value;

                RaisePropertyChanged(nameof(Color));
            }
        }
        private Color color;

        /// <summary>
        /// Gets or sets the mode text.
        /// </summary>
        /// <value>The mode text.</value>
        public string ModeText
        {
            get { return modeText; }
            set
            {
                if (modeText == value)
                    return;

                modeText = value;

                RaisePropertyChanged(nameof(ModeText));
            }
        }
        private string modeText;

        /// <summary>
        /// Gets a value indicating whether this is demo mode.
        /// </summary>
        /// <value><c>true</c> if demo mode; otherwise, <c>false</c>.</value>
        public bool IsDemoMode
        {
            get
            {
                return Mode == AppMode.Demo;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device is connected to a network.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get { return App.IsConnected; }
        }

        /// <summary>
        /// Gets a value indicating whether the app is in offline mode.
        /// </summary>
        /// <value><c>true</c> if offline; otherwise, <c>false</c>.</value>
        public bool OfflineMode
        {
            get { return App.OfflineMode; }
        }

        /// <summary>
        /// Gets or sets the current company.
        /// </summary>
        /// <value>The current company.</value>
        public Company Company
        {
            get
            {
                // Reading Company starts a background load and returns null at once; the value
                // arrives later through the setter's change notification.
                if (_company == null)
                {
                    Task.Run(async () => await LoadCompany());
                }

                return _company;
            }
            set
            {
                if (Equals(_company, value))
                    return;

                _company = value;
                RaisePropertyChanged(nameof(Company));
            }
        }
        private Company _company;

        /// <summary>
        /// Loads the company.
        /// </summary>
        public async Task LoadCompany()
        {
            // The field is read, not Company: its getter would start another LoadCompany.
            if (isLoadingCompany || _company != null)
            {
                return;
            }

            isLoadingCompany = true;

            try
            {
                // When the service yields null or throws, the flag is cleared all the same, so the
                // next read of Company tries again.
                Company = await App.DataService.GetCompany("Galdelin");
                if (_company == null)
                {
                    return;
                }

                // The setter already raised Company when the value changed; these raises also
                // refresh bindings that depend on the company, such as "TandCUrl".
                RaisePropertyChanged(nameof(Company));
                RaisePropertyChanged("TandCUrl");
            }
            finally
            {
                isLoadingCompany = false;
            }
        }
        private bool isLoadingCompany;

        /// <summary>
        /// If connected, navigates to the login page.
        /// </summary>
        public void GoToLoginPage()
        {
            // Without a connection the command does nothing and gives no feedback.
            if (IsConnected)
            {
                App.Instance.ContinueToLoginOrPin(false);
            }
        }

        /// <summary>
        /// Gets the version number to display in the footer of the app.
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion
        {
            get
            {
                // Result is the localized label, a space, then the installed version, e.g.
                // "Version 2.3.1".
                return $"{AppResources.Version} {Xamarin.Essentials.VersionTracking.CurrentVersion}";
            }
        }

    }
}
