/*
 * Backs a unit detail screen with three tabs: a paged list of rides, a dashboard with immobilizer
 * controls, and event notification toggles. LoadData(int) fetches the unit into App.SelectedUnit,
 * then loads rides, dashboard, immobilizer state and events in that order, with IsBusy set around
 * the whole sequence. Switching to the dashboard tab reloads the immobilizer state, and also the
 * dashboard after a ride type was changed. An immobilizer change goes through a Bluetooth scan
 * when the unit has a BLE address and Bluetooth is on; once connected, the command is sent,
 * falling back to the server. Otherwise the server is asked directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Services;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;
using Ride = Galdelin.Valroren.Pro.Core.Models.Ride;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    /// <summary>
    /// Every unit value is read from the static App.SelectedUnit, so code that changes that
    /// selection changes what this model shows; dependent computed properties are raised by name
    /// wherever their inputs change.
    /// </summary>
    public class UnitDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on the first OpenRoute and reused for every later ride, with SetRide swapping
        /// the ride it shows.
        /// </summary>
        private RouteDetailsPage routeDetailsPage;
        /// <summary>
        /// Id of the unit whose rides are in Rides; -1 means none loaded yet. When the selected
        /// unit's id differs, LoadRoutes drops Rides so the new unit's first page is fetched.
        /// </summary>
        private int unitId = -1;
        /// <summary>
        /// Rides requested per call to GetRides, sent together with pageIndex, which LoadRoutes
        /// resets to 1 and LoadMoreRoutes increments.
        /// </summary>
        private readonly int pageSize = 20;
        private int pageIndex;
        /// <summary>
        /// Set when a further page comes back null or empty; LoadMoreRoutes then returns at once
        /// until LoadRoutes clears it.
        /// </summary>
        private bool isEndOfList;
        /// <summary>
        /// Guards LoadMoreRoutes against overlapping calls; IsLoadingMore is the bound counterpart
        /// for the view.
        /// </summary>
        private bool isloadingMore;
        /// <summary>
        /// Set when a ride type was saved with a new value, so the next switch to the dashboard tab
        /// reloads the dashboard; LoadDashboard clears it.
        /// </summary>
        private bool rideTypeChanged;
        private ObservableCollection<Ride> rides;
        private Dashboard dashboard;
        private bool _isBusy;
        private List<UnitEventViewModel> _events = new List<UnitEventViewModel>();
        private Controls.TabItem tab1;
        private Controls.TabItem tab2;
        private Controls.TabItem tab3;
        /// <summary>
        /// While true, ToggleUserEvent ignores every toggle.
        /// </summary>
        private bool isDetaching;
        private bool isImmobilizerEnabled;
        private bool isImmobilizerAvailable;
        private bool isImmobilizerBusy;
        /// <summary>
        /// The target state of the latest SetImmobilizer call, kept because the Bluetooth path
        /// sends the command later from ConnectedToDevice and reads it from here.
        /// </summary>
        private bool latestImmobilizerAction;

        public Command<Ride> SetPrivateTripCommand { get; }
        public Command<Ride> SetBusinessTripCommand { get; }
        public Command<Ride> SetCommutingTripCommand { get; }
        public Command ScanBluetoothCommand { get; }
        public Command LoadMoreCommand { get; }
        public Command LoadMoreEventsCommand { get; }
        public Command ToggleEventCommand { get; }
        public BluetoothService BluetoothService { get; }

        public UnitDetailsViewModel()
        {
            // PullToRefreshCommand comes from the base model; a refresh reloads only the rides,
            // not the dashboard or events.
            PullToRefreshCommand = new Command(async () => { await RefreshRoutes(); });
            SetPrivateTripCommand = new Command<Ride>(async ride =>
            {
                await SetRideType(ride, RideType.Private);
            });
            SetBusinessTripCommand = new Command<Ride>(async ride =>
            {
                await SetRideType(ride, RideType.Business);
            });
            SetCommutingTripCommand = new Command<Ride>(async ride =>
            {
                await SetRideType(ride, RideType.Commute);
            });
            LoadMoreCommand = new Command(async () =>
            {
                await LoadMoreRoutes();
            });
            LoadMoreEventsCommand = new Command(async () =>
            {
                await LoadEvents();
            });
            // The first callback handles each discovered device and the second runs on connection;
            // together they carry the Bluetooth immobilizer flow that ScanBluetooth starts.
            BluetoothService = new BluetoothService(async (s, e) =>
                {
                    await DeviceDiscovered(s, e);
                },
                async (s, e) =>
                {
                    await ConnectedToDevice();
                });
            // Exposed as a plain Command but built as a generic one, so the bound parameter must
            // be a UnitEventViewModel; its Event is what gets toggled.
            ToggleEventCommand = new Command<UnitEventViewModel>(async unitEvent =>
            {
                await ToggleUserEvent(unitEvent.Event);
            });
            ScanBluetoothCommand = new Command(async () =>
            {
                await ScanBluetooth();
            });
            // App holds this handler, so it keeps this instance referenced for as long as the
            // subscription exists.
            App.ChangeOfflineMode += RaiseChangeOfflineMode;
            // Starts on the dashboard tab when offline mode is on, otherwise on the routes tab.
            TabSelected(OfflineMode ? Tab2 : Tab1);
        }

        /// <summary>
        /// Any offline mode change, on or off, moves the view to the dashboard tab, which also
        /// reloads the immobilizer state.
        /// </summary>
        protected virtual void RaiseChangeOfflineMode(object sender, ChangeOfflineModeArgs e)
        {
            RaisePropertyChanged("OfflineMode");
            TabSelected(Tab2);
        }


        public Unit SelectedUnit => App.SelectedUnit;

        /// <summary>
        /// True only when Rides is null or empty and neither IsRefreshing nor IsBusy is set; being
        /// computed, its change is raised by hand from the Rides and IsBusy setters and after each
        /// load.
        /// </summary>
        public bool NoResults => (Rides is null || !Rides.Any()) && !IsRefreshing && !IsBusy;
        public string PageTitle => SelectedUnit != null ? SelectedUnit.UnitName : "";

        public ObservableCollection<Ride> Rides
        {
            get => rides;
            set
            {
                // Compares by reference, so adding items to the same collection never reaches
                // here; the ObservableCollection reports those itself.
                if (Equals(Rides, value)) return;
                rides = value;
                RaisePropertyChanged("NoResults");
                RaisePropertyChanged("Rides");
            }
        }

        public Dashboard Dashboard
        {
            get => dashboard;
            set
            {
                if (Equals(dashboard, value)) return;
                dashboard = value;
                // IsVehicle, IsEquipment and RouteStackItems all read Dashboard, so they are
                // raised with it.
                RaisePropertyChanged("IsVehicle");
                RaisePropertyChanged("IsEquipment");
                RaisePropertyChanged("RouteStackItems");
                RaisePropertyChanged("Dashboard");
            }
        }

        public List<UnitEventViewModel> Events
        {
            get => _events;
            set
            {
                if (Equals(Events, value)) return;
                _events = value;
                RaisePropertyChanged("Events");
            }
        }

        public bool HasEvents => _events.Any();

        /// <summary>
        /// All three dashboard flags require Tab2 to be selected, and TabSelected raises them after
        /// each switch. A tag unit shows only the tag view, never the vehicle or equipment view.
        /// </summary>
        public bool IsVehicle => Tab2.IsSelected && Dashboard?.Vehicle != null && SelectedUnit?.IsTag != true;
        public bool IsEquipment => Tab2.IsSelected && Dashboard?.Equipment != null && SelectedUnit?.IsTag != true;
        public bool IsTag => Tab2.IsSelected && (SelectedUnit?.IsTag ?? false);

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                // HasImmobilizer is false while IsBusy is true, so it is raised here.
                RaisePropertyChanged("HasImmobilizer");
                RaisePropertyChanged("IsBusy");
                RaisePropertyChanged("NoResults");
            }
        }

        public Controls.TabItem Tab1
        {
            get
            {
                // Tab1 starts selected. The tabs are built on first access, which lets the
                // constructor's TabSelected call create all three.
                if (tab1 is null)
                    tab1 = new Controls.TabItem { Index = 0, Text = AppResources.Routes, TabSelected = TabSelected, IsSelected = true };
                return tab1;
            }
        }

        public Controls.TabItem Tab2
        {
            get
            {
                if (tab2 is null)
                    tab2 = new Controls.TabItem { Index = 1, Text = AppResources.Dashboard, TabSelected = TabSelected };
                return tab2;
            }
        }

        public bool IsDetaching
        {
            get => isDetaching;
            set
            {
                if (isDetaching == value)
                    return;
                isDetaching = value;
                RaisePropertyChanged("IsDetaching");
            }
        }

        public Controls.TabItem Tab3
        {
            get
            {
                if (tab3 is null)
                    tab3 = new Controls.TabItem { Index = 2, Text = AppResources.Notifications, TabSelected = TabSelected };
                return tab3;
            }
        }

        /// <summary>
        /// Clears all three selections and then selects by Index, so indexes 0 to 2 leave exactly
        /// one tab selected and any other index leaves none. The dashboard loads run on Task.Run
        /// without being awaited, so they finish after this method returns.
        /// </summary>
        public void TabSelected(Controls.TabItem tabItem)
        {
            if (tabItem is null)
                return;

            Tab1.IsSelected = false;
            Tab2.IsSelected = false;
            Tab3.IsSelected = false;

            switch (tabItem.Index)
            {
                case 0:
                    Tab1.IsSelected = true;
                    break;
                case 1:
                    Tab2.IsSelected = true;
                    if (rideTypeChanged)
                    {
                        Task.Run(async () => { await LoadDashboard(); });
                    }
                    Task.Run(async () => { await LoadImmobilizerState(); });
                    break;
                case 2:
                    Tab3.IsSelected = true;
                    break;
            }

            RaisePropertyChanged("IsVehicle");
            RaisePropertyChanged("IsEquipment");
            RaisePropertyChanged("IsTag");
        }

        public List<StackItem> RouteStackItems => GetRouteStackItems();

        /// <summary>
        /// Dropping Rides first makes LoadRoutes fetch page 1 again even for the same unit.
        /// </summary>
        public async Task RefreshRoutes()
        {
            Rides = null;
            await LoadRoutes();
        }

        /// <summary>
        /// Clearing Dashboard and Rides first leaves nothing from a previous unit bound during the
        /// loads, which run strictly one after another.
        /// </summary>
        public async Task LoadData()
        {
            Dashboard = null;
            Rides = null;
            IsBusy = true;
            await LoadRoutes();
            await LoadDashboard();
            // Does nothing unless the dashboard tab is selected.
            await LoadImmobilizerState();
            await LoadEvents();
            IsBusy = false;
        }

        /// <summary>
        /// Selects the routes tab, then replaces App.SelectedUnit with a fresh fetch. A null result
        /// shows a not-found alert and stops before any data loads, leaving Dashboard and Rides
        /// null.
        /// </summary>
        public async Task LoadData(int unitId)
        {
            Dashboard = null;
            Rides = null;
            IsBusy = true;
            TabSelected(Tab1);
            App.SelectedUnit = await App.DataService.GetUnit(unitId);
            if (SelectedUnit == null)
            {
                await App.DisplayAlert(nameof(UnitDetailsViewModel), nameof(Object), AppResources.NotFound, AppResources.Ok);
                IsBusy = false;
                return;
            }

            await LoadData();
        }

        private async Task LoadDashboard()
        {
            if (SelectedUnit is null)
                return;

            Dashboard = await App.DataService.GetDashboard(SelectedUnit.Id);
            // Cleared only after the fetch returns; if GetDashboard throws, the flag stays set and
            // the next dashboard tab switch tries again.
            rideTypeChanged = false;
            RaisePropertyChanged("NoResults");
        }

        /// <summary>
        /// Clears the current list in place, which raises no change, then loads only for units with
        /// ride registration. For other units or a null response the list stays empty; a successful
        /// load assigns a new list, which does raise Events.
        /// </summary>
        private async Task LoadEvents()
        {
            Events.Clear();
            if (SelectedUnit is null || !SelectedUnit.RideRegistration)
                return;
            var response = await App.DataService.GetEventPushNotifications(SelectedUnit.UnitCode);
            if (response is null)
                return;
            Events = response.ToList();
        }

        /// <summary>
        /// Adds a push notification for the event if it has none, otherwise removes it. Creating
        /// replaces the whole Events list with what the service returns; removing only clears
        /// Notification on the matching entry. IsBusy is set before the guards, and finally resets
        /// it on every return path.
        /// </summary>
        private async Task ToggleUserEvent(Event @event)
        {
            try
            {
                IsBusy = true;
                if (@event is null || IsDetaching)
                    return;

                // Matches by reference to the Event of an entry already in Events; an event not in
                // the list is ignored.
                var changeEvent = Events.FirstOrDefault(x => x.Event == @event);
                if (changeEvent is null)
                    return;

                if (changeEvent.Notification is null)
                {
                    changeEvent.Notification = new EventPushNotification { EventCode = @event.Code, AppLabel = App.Label, UnitCode = SelectedUnit.UnitCode };
                    Events = (await App.DataService.CreateEventPushNotifications(new[] { changeEvent })).ToList();
                    return;
                }

                if (await App.DataService.RemoveEventPushNotifications(new[] { changeEvent.Notification.Id }))
                {
                    changeEvent.Notification = null;
                    return;
                }

                // Reached only when the removal call returns false.
                await App.DisplayAlert(nameof(UnitDetailsViewModel) + "." + nameof(ToggleUserEvent) + ".Remove", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/" + nameof(ToggleUserEvent), ex?.ToString(), ex);
                await App.DisplayAlert(nameof(UnitDetailsViewModel) + "." + nameof(ToggleUserEvent) + ".Error", AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Resets paging to page 1 on every call; a tag unit gets no rides. Rides are fetched only
        /// when Rides is null, so a call for the same unit with rides present keeps the list and
        /// just ends refreshing. Each fetched page is sorted newest start first.
        /// </summary>
        private async Task LoadRoutes()
        {
            pageIndex = 1;
            isEndOfList = false;
            isloadingMore = false;
            RaisePropertyChanged("PageTitle");
            if (SelectedUnit is null || SelectedUnit.IsTag)
                return;
            if (SelectedUnit.Id != unitId)
                Rides = null;
            RaisePropertyChanged("SelectedUnit");
            RaisePropertyChanged(nameof(HasUnitWithBluetooth));

            if (Rides is null && SelectedUnit != null)
            {
                var response = await App.DataService.GetRides(App.SelectedUnit.Id, pageSize, pageIndex);
                if (response != null)
                    Rides = new ObservableCollection<Ride>(response.OrderByDescending(b => b.Start));
                else
                    Rides = new ObservableCollection<Ride>();
            }

            IsRefreshing = false;

            // Remembered so the next call can tell whether the selected unit changed.
            unitId = App.SelectedUnit.Id;

            RaisePropertyChanged("NoResults");
        }

        /// <summary>
        /// Appends the next page to Rides. Example: after LoadRoutes pageIndex is 1, so the first
        /// call here waits one second and asks for page 2; a null or empty page sets isEndOfList
        /// and every later call returns at once.
        /// </summary>
        public async Task LoadMoreRoutes()
        {
            try
            {
                if (isloadingMore || isEndOfList)
                    return;

                isloadingMore = true;
                IsLoadingMore = true;
                await Task.Delay(1000);
                pageIndex++;
                if (Rides is null)
                    return;

                var response = await App.DataService.GetRides(App.SelectedUnit.Id, pageSize, pageIndex);
                if (response != null && response.Any())
                {
                    // Sorting applies within this page only; the order across pages follows the
                    // order the service returns them in.
                    foreach (var itm in response.OrderByDescending(b => b.Start))
                        Rides.Add(itm);
                }
                else
                    isEndOfList = true;

                isloadingMore = false;
                IsLoadingMore = false;
            }
            catch (Exception ex)
            {
                // The failed page is asked for again on the next call.
                pageIndex--;
                isloadingMore = false;
                IsLoadingMore = false;
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/" + nameof(LoadMoreRoutes), ex?.ToString(), ex);
            }
        }

        /// <summary>
        /// Searches only the rides loaded so far; an id not among them gives null.
        /// </summary>
        public Ride GetRideFromId(int rideId)
        {
            return Rides.FirstOrDefault(x => x.Id == rideId);
        }

        /// <summary>
        /// Being async void, callers cannot await the modal push or see its exceptions.
        /// </summary>
        public async void OpenRoute(Ride ride)
        {
            if (routeDetailsPage is null)
                routeDetailsPage = new RouteDetailsPage();
            routeDetailsPage.SetRide(ride);
            await App.PushModal(routeDetailsPage);
        }

        /// <summary>
        /// Null when no vehicle dashboard is loaded; otherwise a single item holding the yearly
        /// private kilometers.
        /// </summary>
        private List<StackItem> GetRouteStackItems()
        {
            if (Dashboard?.Vehicle is null)
                return null;
            return new List<StackItem>
            {
                new StackItem { Color = Styles.TripPrivateColor, Value = Dashboard.Vehicle.YearlyDrivenPrivateKilometers },
            };
        }

        /// <summary>
        /// Sets the type on the ride first, then saves; a false result restores the old type and
        /// shows an alert. A successful save while the dashboard tab is open reloads the dashboard,
        /// which clears rideTypeChanged, but the following step sets it again, so the next switch
        /// to that tab reloads once more.
        /// </summary>
        public async Task SetRideType(Ride ride, RideType rideType)
        {
            try
            {
                // Choosing the current type changes nothing and leaves the ride's menu open;
                // finally still clears IsRefreshing.
                if (ride.RideType == rideType)
                    return;
                RideType originalRideType = ride.RideType;
                ride.RideType = rideType;
                if (!await App.DataService.SetRideType(ride))
                {
                    ride.RideType = originalRideType;
                    await App.DisplayAlert(nameof(UnitDetailsViewModel) + "." + nameof(SetRideType), AppResources.SaveFailed, AppResources.TryAgainLater, AppResources.Ok);
                }
                else if (Tab2.IsSelected)
                {
                    await LoadDashboard();
                }
                // True only when the save went through with a new type; a failed save restores the
                // original, making it false and clearing a flag left by an earlier change.
                rideTypeChanged = !(ride.RideType == originalRideType);
                ride.ForceCloseCommand.Execute(null);
                RaisePropertyChanged("RouteStackItems");
                return;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/" + nameof(SetRideType), ex?.ToString(), ex);
                return;
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Green only when the immobilizer is off and no operation is running; red while busy or
        /// on.
        /// </summary>
        public Color ImmobilizerColor
        {
            get
            {
                if (!IsImmobilizerEnabled && !IsImmobilizerBusy)
                    return Color.Green;
                return Color.Red;
            }
        }

        public bool IsImmobilizerEnabled
        {
            get => isImmobilizerEnabled;
            set
            {
                if (isImmobilizerEnabled == value)
                    return;
                isImmobilizerEnabled = value;
                RaisePropertyChanged("ImmobilizerColor");
                RaisePropertyChanged("ImmobilizerIcon");
                RaisePropertyChanged("IsImmobilizerEnabled");
            }
        }

        public bool IsImmobilizerAvailable
        {
            get => isImmobilizerAvailable;
            set
            {
                if (isImmobilizerAvailable == value)
                    return;
                isImmobilizerAvailable = value;
                RaisePropertyChanged("IsImmobilizerAvailable");
            }
        }

        public bool IsImmobilizerBusy
        {
            get => isImmobilizerBusy;
            set
            {
                if (isImmobilizerBusy == value)
                    return;
                isImmobilizerBusy = value;
                RaisePropertyChanged("ImmobilizerColor");
                RaisePropertyChanged("IsImmobilizerBusy");
            }
        }

        public bool HasImmobilizer => (SelectedUnit?.SoftwareImmobilizerEnabled ?? false) && !IsBusy;

        public string ImmobilizerIcon => !IsImmobilizerEnabled ? "unlock" : "lock";

        /// <summary>
        /// Runs only with the dashboard tab selected. It first assumes off and available, and keeps
        /// that for units without a software immobilizer. Online it asks the server; offline it
        /// reads the state stored with the unit in local storage. A null state marks the
        /// immobilizer unavailable, and finally clears busy on every path.
        /// </summary>
        internal async Task LoadImmobilizerState()
        {
            if (!Tab2.IsSelected)
                return;
            try
            {
                IsImmobilizerEnabled = false;
                IsImmobilizerAvailable = true;

                if (!SelectedUnit.SoftwareImmobilizerEnabled)
                    return;

                IsImmobilizerBusy = true;

                var state = App.IsConnected
                    ? await App.DataService.GetImmobilizerState(SelectedUnit.Id)
                    : LocalStorageHelper.Units.FirstOrDefault(x => x.Id == SelectedUnit.Id)?.ImmobilizerState;

                if (state == null)
                {
                    IsImmobilizerAvailable = false;
                    return;
                }

                IsImmobilizerEnabled = state.Value;
                return;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/LoadImmobilizerStatus", ex?.ToString(), ex);
                return;
            }
            finally
            {
                IsImmobilizerBusy = false;
                RaisePropertyChanged("ImmobilizerColor");
            }
        }

        /// <summary>
        /// Records the requested state before anything else, because the Bluetooth path only starts
        /// a scan here and returns. Otherwise the server decides: true applies the new state after
        /// a short pause, false shows an alert.
        /// </summary>
        internal async Task SetImmobilizer(bool isEnabled)
        {
            LatestImmobilizerAction = isEnabled;
            try
            {
                IsImmobilizerBusy = true;

                if (HasUnitWithBluetooth && !BluetoothService.IsBluetoothOff)
                {
                    BluetoothService.SetUnit(SelectedUnit);
                    await ScanBluetooth();
                    return;
                }

                if (await App.DataService.SetImmobilizer(SelectedUnit.Id, isEnabled))
                {
                    await SetImmobilizerAction(isEnabled);
                    if (IsImmobilizerEnabled)
                        return;
                }
                else
                {
                    IsImmobilizerBusy = false;
                    await App.DisplayAlert(nameof(UnitDetailsViewModel) + "." + nameof(SetImmobilizer), AppResources.SetImmobilizerFailed, AppResources.TryAgainLater, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/" + nameof(SetImmobilizer), ex?.ToString(), ex);
            }
            finally
            {
                IsImmobilizerBusy = false;
            }
        }

        private async Task SetImmobilizerAction(bool isEnabled)
        {
            // Clears busy, waits 200 ms, then sets the state, so the color and icon switch after
            // the busy indicator ends.
            IsImmobilizerBusy = false;
            await Task.Delay(200);
            IsImmobilizerEnabled = isEnabled;
        }

        /// <summary>
        /// Any non-empty BLE address counts; this decides whether SetImmobilizer goes through
        /// Bluetooth.
        /// </summary>
        public bool HasUnitWithBluetooth => !string.IsNullOrEmpty(SelectedUnit?.BLEMacAddress);

        /// <summary>
        /// Builds a new command on each read; it always requests disabling.
        /// </summary>
        public Command DisableImmobilizerCommand => new Command(async () => { await SetImmobilizer(false); });

        public bool LatestImmobilizerAction
        {
            get => latestImmobilizerAction;
            private set
            {
                if (latestImmobilizerAction == value)
                    return;
                latestImmobilizerAction = value;
                RaisePropertyChanged("LatestImmobilizerAction");
            }
        }

        /// <summary>
        /// Runs once the Bluetooth connection is made. Busy is cleared and the device disconnected
        /// in finally, whether the command went through or not.
        /// </summary>
        private async Task ConnectedToDevice()
        {
            try
            {
                // If the Bluetooth send fails, the server is asked instead. The local state is set
                // only when one of them took the command.
                if (await BluetoothService.SendImmobilizerCommandAsync(LatestImmobilizerAction)
                    || await App.DataService.SetImmobilizer(SelectedUnit.Id, LatestImmobilizerAction))
                    await SetImmobilizerAction(LatestImmobilizerAction);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, nameof(UnitDetailsViewModel) + "/" + nameof(ConnectedToDevice), ex?.ToString(), ex);
            }
            finally
            {
                IsImmobilizerBusy = false;
                await BluetoothService.DisconnectDevice();
            }
        }

        /// <summary>
        /// BluetoothService.DeviceDiscovered decides whether the found device is the one to use;
        /// only then is a connection opened.
        /// </summary>
        private async Task DeviceDiscovered(object sender, DeviceEventArgs args)
        {
            if (BluetoothService.DeviceDiscovered(sender, args))
            {
                await BluetoothService.ConnectToDevice();
            }
        }

        /// <summary>
        /// Busy is set before the scan starts, so the immobilizer control shows progress while
        /// discovery runs.
        /// </summary>
        public async Task ScanBluetooth()
        {
            IsImmobilizerBusy = true;
            await BluetoothService.Scan();
        }
    }
}
