/*
 * A demo implementation of IValrorenClient that answers the app's requests from spreadsheet rows
 * fetched through GoogleSheetClient, from in-memory lists and from App's static test settings.
 * Units, geofences, event notifications and enhanced surveillances are fetched once, cached in
 * fields and then edited in memory. ResetTestData drops every cache except the units, so the next
 * call fetches again. Rides are cached by GetRides, so it must run before SetRideType or
 * GetDashboard can see any ride. Most calls first wait in SimulateServerDelay, and each message
 * change is written back through App.Instance.UpdateLocalMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.DebugModels;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Interfaces;
using Galdelin.Valroren.Pro.Core.Models;
using Debug = System.Diagnostics.Debug;


namespace Galdelin.Valroren.Pro.Core.Clients
{
    public class DemoClient : IValrorenClient
    {
        /// <summary>
        /// Wait applied by SimulateServerDelay, 1.5 seconds for each call that uses it.
        /// </summary>
        private const int millisecondsDelay = 1500;

        /// <summary>
        /// Passed, together with a sheet id, to every GoogleSheetClient.GetItems call in this
        /// class.
        /// </summary>
        private const string workbook = "YOUR_WORKBOOK_ID";

        private GoogleSheetClient gsService;

        /// <summary>
        /// A null value in this field and the next two means "not loaded yet"; GetGeofences fills
        /// Geofences and EventNotifications, and GetEnhancedSurveillance or
        /// SaveEnhancedSurveillance fills EnhancedSurveillances.
        /// </summary>
        private List<Geofence> Geofences;

        private List<EventNotification> EventNotifications;

        private List<EnhancedSurveillance> EnhancedSurveillances;

        private IEnumerable<Ride> Rides;

        /// <summary>
        /// Once set, GetUnits returns this list without fetching; ResetTestData leaves it
        /// untouched, and a caller may assign its own units here.
        /// </summary>
        public IEnumerable<Unit> TestUnits;

        private LogHelper _logger;


        /// <summary>
        /// Single state shared by all units and read by GetImmobilizerState; SetImmobilizer always
        /// stores a bool here, so null only comes from outside assignment.
        /// </summary>
        public bool? IsImmobilizerEnabled = true;

        /// <summary>
        /// One-shot failure switch: the next SetImmobilizer call returns false and clears it.
        /// </summary>
        public bool SetImmobilizerFails;

        /// <summary>
        /// Raised only by RaiseUnauthorized, with a null sender.
        /// </summary>
        public event EventHandler Unauthorized;

        public DemoClient(LogHelper logger) {
            _logger = logger;
            gsService = new GoogleSheetClient();
            ResetTestData();
        }

        /// <summary>
        /// After this, the next geofence, notification, surveillance or ride call reads its sheet
        /// again.
        /// </summary>
        public void ResetTestData()
        {
            Geofences = null;
            EventNotifications = null;
            EnhancedSurveillances = null;
            Rides = null;
        }

        /// <summary>
        /// Goes through GetUnits, so the first call may fetch; returns null when there is no unit
        /// list or no unit with that id.
        /// </summary>
        public async Task<Unit> GetUnit(int unitId)
        {
            var units = await this.GetUnits();

            if (units == null)
            {
                return null;
            }

            return units.FirstOrDefault(b => b.Id == unitId);
        }

        /// <summary>
        /// These generators are read only by GenerateData.
        /// </summary>
        private Random rndDirection = new Random();
        private Random rndLat = new Random();
        private Random rndLon = new Random();
        private Random rndActualState = new Random();
        private Random rndUnitType = new Random();

        /// <summary>
        /// If the fetch yields null, TestUnits stays null and the next call tries the sheet again.
        /// </summary>
        public async Task<IEnumerable<Unit>> GetUnits()
        {
            if (this.TestUnits != null)
            {
                return this.TestUnits;
            }

            const string sheet = "128901490";
            TestUnits = await gsService.GetItems<Unit>(workbook, sheet);
            return TestUnits;
        }

        /// <summary>
        /// Every call fetches the whole sheet again and replaces the ride cache, so earlier
        /// SetRideType edits are lost.
        /// </summary>
        public async Task<IEnumerable<Ride>> GetRides(
            int unitId,
            int pageSize,
            int pageIndex)
        {
            const string gid = "860766102";
            var rides = await gsService.GetItems<Ride>(workbook, gid);
            // Caches the rides of every unit from the last fetch. SetRideType and GetDashboard read
            // this field, and GetDashboard picks the requested unit's rides from it.
            this.Rides = rides;

            // pageIndex is 1-based: with pageIndex 2 and pageSize 10, rides 11 to 20 of that unit
            // are returned.
            return this.Rides?.Where(b => b.UnitId == unitId).Skip((pageIndex - 1) * pageSize).Take(pageSize);
        }

        /// <summary>
        /// Edits the cached ride object in place, so GetDashboard sees the new type until GetRides
        /// replaces the cache. It returns false when no rides are cached, the id is not found, or
        /// the id is 1.
        /// </summary>
        public async Task<bool> SetRideType(
            Ride ride)
        {
            await this.SimulateServerDelay();

            var item = this.Rides?.FirstOrDefault(x => x.Id == ride.Id);
            if (item == null || ride.Id == 1)
            {
                return false;
            }

            item.RideType = ride.RideType;

            return true;
        }

        /// <summary>
        /// Returns null until GetRides has filled the ride cache. The unit must exist, because its
        /// address, name and code are read before any branch.
        /// </summary>
        public async Task<Dashboard> GetDashboard(int unitId)
        {
            if (this.Rides == null)
            {
                return null;
            }
            var unit = await this.GetUnit(unitId);
            var rides = this.Rides.Where(b => b.UnitId == unitId);
            double privateCounter = 0;
            double totalCounter = 0;
            string lastLocation = unit.Address;

            Dashboard result = new Dashboard();

            // The unit's rides, in sheet order, decide the result: ride distances 10 (private) and
            // 20 give CurrentMilage 30 and YearlyDrivenPrivateKilometers 10. LastLocation is the
            // stop address of the last ride listed.
            if(rides.Any())
            {
                privateCounter = rides.Where(b=>b.RideType == RideType.Private).Sum(b => b.Distance);
                totalCounter = rides.Sum(b => b.Distance);
                lastLocation = rides.Last().StopAddress;
                result.Vehicle = new Vehicle
                {
                    CurrentMilage = totalCounter,
                    YearlyDrivenPrivateKilometers = privateCounter,
                    LastLocation = lastLocation,
                    Name = unit.UnitName,
                    UnitCode = unit.UnitCode,
                };
            }
            else if (unitId == 3)
            {
                result.Equipment = new Equipment
                {
                    CurrentIgnitionTime = 1500,
                    CurrentOperatingTime = 1200,
                    CurrentPtoOperatingTime = 150,
                    LastLocation = lastLocation,
                    Name = unit.UnitName,
                    UnitCode = unit.UnitCode,
                };
            }
            else if (unitId == 4)
            {
                result.Equipment = new Equipment {
                    CurrentIgnitionTime = 1250,
                    CurrentOperatingTime = 1104,
                    CurrentPtoOperatingTime = 120,
                    LastLocation = lastLocation,
                    Name = unit.UnitName,
                    UnitCode = unit.UnitCode,
                };
            }
            else
            {
                // Any other unit without rides gets -1 for all three time values.
                result.Equipment = new Equipment {
                    CurrentIgnitionTime = -1,
                    CurrentOperatingTime = -1,
                    CurrentPtoOperatingTime = -1,
                    LastLocation = lastLocation,
                    Name = unit.UnitName,
                    UnitCode = unit.UnitCode,
                };
            }

            return result;
        }

        /// <summary>
        /// Fetches every position on each call and keeps the ride's unit's positions from Start to
        /// Stop, both ends included.
        /// </summary>
        public async Task<IEnumerable<UnitPosition>> GetPositions(
            Ride ride)
        {
            const string sheet = "713952812";
            var positions = await this.gsService.GetItems<UnitPosition>(workbook, sheet);
            return positions?.Where(b => b.UnitId == ride.UnitId && b.TimeStamp >= ride.Start && b.TimeStamp <= ride.Stop);
        }


        /// <summary>
        /// When App.TestAcceptTAndCFailed is set, acceptance fails; otherwise the flag is persisted
        /// in LocalStorageHelper, which HasAcceptedTandC reads.
        /// </summary>
        public async Task<bool> AcceptTandC()
        {
            await SimulateServerDelay();
            if (App.TestAcceptTAndCFailed)
            {
                return false;
            }

            LocalStorageHelper.HasAcceptedTandC = true;
            return true;
        }

        public async Task<bool> HasAcceptedTandC()
        {
            await SimulateServerDelay();
            return LocalStorageHelper.HasAcceptedTandC;
        }

        /// <summary>
        /// Passed straight to Companies, with no simulated delay.
        /// </summary>
        public async Task<Company> GetCompany(string company)
        {
            return await Companies.GetCompany(company);
        }

        /// <summary>
        /// Returns null when App.Messages is null; ToList returns a snapshot, so later changes to
        /// App.Messages do not alter a page already returned.
        /// </summary>
        public async Task<IEnumerable<Message>> GetMessages(int pageSize, int pageIndex)
        {
            await SimulateServerDelay();
            // Pages are 0-based, as MessageListViewModel asks for them, and newest first.
            return App.Messages?.OrderByDescending(m => m.Sent).Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// Changes the message object held in App.Messages and then saves the list; returns null
        /// when the id is unknown.
        /// </summary>
        public async Task<Message> SetMessageRead(int id, bool isRead)
        {
            await SimulateServerDelay();
            Message message = App.Messages?.FirstOrDefault(x => x.Id == id);
            if (message == null)
            {
                return null;
            }
            message.IsRead = isRead;

            await App.Instance.UpdateLocalMessages();
            return message;
        }

        /// <summary>
        /// Removes the message from App.Messages and saves the list; the removed message is
        /// returned, or null when the id is unknown.
        /// </summary>
        public async Task<Message> DeleteMessage(int id)
        {
            await SimulateServerDelay();
            Message message = App.Messages?.FirstOrDefault(x => x.Id == id);
            if (message == null)
            {
                return null;
            }

            App.Messages.Remove(message);
            await App.Instance.UpdateLocalMessages();

            return message;
        }

        /// <summary>
        /// The first message of a new list gets id 0. With ids 0, 3 and 5 the next id is 6, and an
        /// empty, non-null list also gives 0 through DefaultIfEmpty(-1).
        /// </summary>
        public async Task<Message> CreateMessage(Message message)
        {
            if (App.Messages == null)
            {
                message.Id = 0;
                App.Messages = new List<Message>();
            }
            else
            {
                // The new id is one more than the highest, so a deletion never makes it repeat one.
                message.Id = App.Messages.Select(m => m.Id).DefaultIfEmpty(-1).Max() + 1;
            }

            // The id is assigned before the delay and the add after it, so two overlapping calls
            // can both read the same highest id and produce equal ids.
            await SimulateServerDelay();
            App.Messages.Add(message);
            await App.Instance.UpdateLocalMessages();

            return message;
        }

        /// <summary>
        /// Notifications and geofences are fetched only while their caches are null. The attaching
        /// loop still runs on every call, so removals from EventNotifications show up the next time
        /// this is called.
        /// </summary>
        public async Task<IEnumerable<Geofence>> GetGeofences()
        {
            const string sheet = "720782293";
            if (EventNotifications == null)
            {
                EventNotifications = (await gsService.GetItems<EventNotification>(workbook, "548852656")).ToList();
            }

            if (Geofences == null)
            {
                Geofences = (await gsService.GetItems<Geofence>(workbook, sheet)).ToList();
            }

            if (Geofences != null)
            {
                foreach (var geofence in Geofences)
                {
                    // A new array is built per geofence each call; arrays handed out earlier keep
                    // the old notifications.
                    geofence.EventNotifications = EventNotifications.Where(b => b.GeofenceId == geofence.Id).ToArray();
                }
            }

            return Geofences;
        }

        /// <summary>
        /// Overwrites the address with text built from the name, then stores the geofence if this
        /// instance is not already in the list.
        /// </summary>
        public async Task<Geofence> SaveGeofence(Geofence geofence)
        {
            await SimulateServerDelay();

            geofence.Address = "Updated Address " + geofence.Name;
            // Contains compares references unless Geofence overrides equality, so an edited copy
            // of a stored geofence would be added again rather than replacing it. Before the first
            // GetGeofences, or after ResetTestData, the stored geofences are loaded first.
            if (!(Geofences ?? await GetGeofences()).Contains(geofence))
            {
                Geofences.Add(geofence);
            }

            return geofence;
        }

        /// <summary>
        /// Returns true whether or not a geofence with that id existed.
        /// </summary>
        public async Task<bool> DeleteGeofence(int geofenceId)
        {
            await SimulateServerDelay();

            var item = (Geofences ?? await GetGeofences()).FirstOrDefault(b => b.Id == geofenceId);
            if (item != null)
            {
                Geofences.Remove(item);
            }

            return true;
        }

        /// <summary>
        /// Notifications are removed before the delay; geofences get their updated
        /// EventNotifications arrays only on the next GetGeofences.
        /// </summary>
        public async Task<bool> DeleteEventNotifications(int[] eventNotificationIds)
        {
            if (EventNotifications == null)
            {
                await GetGeofences();
            }

            foreach (var id in eventNotificationIds)
            {
                // An id that is not in the list is already gone, so it is skipped.
                EventNotifications.Remove(EventNotifications.FirstOrDefault(b => b.Id == id));
            }
            await SimulateServerDelay();

            return true;
        }

        /// <summary>
        /// This method and the five after it wait and then return an empty list or true without
        /// reading their arguments.
        /// </summary>
        public async Task<IEnumerable<EventNotification>> GetNotifications(string unitCode)
        {
            await SimulateServerDelay();
            return new List<EventNotification>();
        }

        public async Task<IEnumerable<EventNotification>> CreateEventNotifications(
            EventNotification[] eventNotifications)
        {
            await SimulateServerDelay();
            return new List<EventNotification>();
        }

        public async Task<IEnumerable<EventNotification>> UpdateEventNotifications(
            EventNotification[] eventNotifications)
        {
            await SimulateServerDelay();
            return new List<EventNotification>();
        }

        public async Task<IEnumerable<UnitEventViewModel>> GetEventPushNotifications(
            string unitCode)
        {
            await SimulateServerDelay();
            return new List<UnitEventViewModel>();
        }

        public async Task<IEnumerable<UnitEventViewModel>> CreateEventPushNotifications(
            IEnumerable<UnitEventViewModel> viewModels)
        {
            await SimulateServerDelay();
            return new List<UnitEventViewModel>();
        }

        public async Task<bool> RemoveEventPushNotifications(
            int[] ids)
        {
            await SimulateServerDelay();
            return true;
        }

        /// <summary>
        /// Loads the sheet only while the cache is null and uses a fixed one-second wait instead of
        /// SimulateServerDelay; returns the first entry with the unit code, or null.
        /// </summary>
        public async Task<EnhancedSurveillance> GetEnhancedSurveillance(string unitCode)
        {
            if (EnhancedSurveillances == null)
            {
                EnhancedSurveillances = (await gsService.GetItems<EnhancedSurveillance>(
                                   workbook, "1135232954")).ToList();
            }

            await Task.Delay(1000);

            var result = EnhancedSurveillances?.FirstOrDefault(b => b.UnitCode == unitCode);

            return result;
        }

        /// <summary>
        /// Matching is by Contains, so the same instance is moved to the end of the list. A
        /// different instance with the same UnitCode is added beside the old one, and
        /// GetEnhancedSurveillance keeps returning the first. If this creates the list before any
        /// fetch, the sheet is never read afterwards, because the cache is no longer null.
        /// </summary>
        public async Task<EnhancedSurveillance>
            SaveEnhancedSurveillance(EnhancedSurveillance enhancedSurveillance)
        {
            await SimulateServerDelay();

            if (EnhancedSurveillances == null)
            {
                EnhancedSurveillances = new List<EnhancedSurveillance>();
            }

            if (EnhancedSurveillances?.Contains(enhancedSurveillance) == true)
            {
                EnhancedSurveillances.Remove(enhancedSurveillance);
            }

            EnhancedSurveillances.Add(enhancedSurveillance);
            return enhancedSurveillance;
        }

        private async Task SimulateServerDelay()
        {
            await Task.Delay(millisecondsDelay);
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so direction runs 0 to 358, the state index 0 to 2
        /// and the type index 0 to 9 before the casts to UnitState and UnitType.
        /// </summary>
        public void GenerateData()
        {
            for (int i = 0; i < 100; i++)
            {
                var direction = rndDirection.Next(0, 359);
                var lat = rndLat.NextDouble(51.0, 53.0);
                var lon = rndLon.NextDouble(5.0, 6.0);
                var actualState = rndActualState.Next(0, 3);
                var unitType = rndUnitType.Next(0, 10);
                Unit testUnit = new Unit(
                    i,
                    $"Audi {i}",
                    $"DIR{direction}",
                    $"Address{i}",
                    lat,
                    lon,
                    direction,
                    (UnitState)actualState,
                    (UnitType)unitType);
            }
        }

        /// <summary>
        /// Lets demo code trigger the same Unauthorized event that subscribers listen to.
        /// </summary>
        public void RaiseUnauthorized()
        {
            Unauthorized?.Invoke(null, EventArgs.Empty);
        }

		/// <summary>
		/// A non-empty App.TestAppUpdateVersion is returned after the delay. Otherwise both
		/// arguments are required, AppName must match exactly, Os must match ignoring case, and the
		/// first match's Version, or null, is returned.
		/// </summary>
		public async Task<string> GetRequiredAppVersion(string appName, string os) {
			if (!string.IsNullOrEmpty(App.TestAppUpdateVersion)) {
				await SimulateServerDelay();
				return App.TestAppUpdateVersion;
			}

			if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(os)) {
				return null;
			}

			const string sheet = "1162380119";
			var items = await gsService.GetItems<AppInfo>(workbook, sheet);
			return items?.FirstOrDefault(b => {
				return b.AppName == appName && b.Os?.ToLower() == os?.ToLower();
			})?.Version;
		}

        /// <summary>
        /// The delay runs only in test modes. An active window spans now minus 5 seconds to now
        /// plus 5 seconds, and an inactive one ended 10 seconds ago. In Off mode the sheet is read,
        /// and the first entry for the app and language whose From to To range contains the current
        /// time is returned.
        /// </summary>
        public async Task<MaintenanceSchedule> GetMaintenance(string appName, string language)
        {
            if (App.TestMaintenance != TestMaintenanceMode.Off)
            {
                await SimulateServerDelay();
            }

            switch (App.TestMaintenance)
            {
                case TestMaintenanceMode.ReturnActiveMaintenance:
                    return new MaintenanceSchedule
                    {
                        From = DateTimeOffset.Now.AddSeconds(-5),
                        To = DateTimeOffset.Now.AddSeconds(5),
                        MaintenanceText = "Test Maintenance Mode",
                    };
                case TestMaintenanceMode.ReturnInActiveMaintenance:
                    return new MaintenanceSchedule
                    {
                        From = DateTimeOffset.Now.AddSeconds(-30),
                        To = DateTimeOffset.Now.AddSeconds(-10),
                        MaintenanceText = "Test Maintenance Mode",
                    };
                case TestMaintenanceMode.ReturnEmtpyMaintenance:
                    return new MaintenanceSchedule {};
                case TestMaintenanceMode.ReturnNull:
                    return null;
                case TestMaintenanceMode.Off:
                default:
                    // Production
                    if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(language)) {
                        return null;
                    }

                    const string sheet = "1395887647";
                    var items = await this.gsService.GetItems<MaintenanceSchedule>(workbook, sheet);
                    return items?.FirstOrDefault(
                        b => b.AppName == appName &&
                             b.Language == language &&
                             b.From <= DateTimeOffset.Now &&
                             DateTimeOffset.Now <= b.To);
            }
        }

        /// <summary>
        /// unitId is ignored, because one state is shared by all units; after a stored value,
        /// HasValue is true, so success is reported.
        /// </summary>
        public async Task<bool> SetImmobilizer(int unitId, bool immobilizerEnabled)
        {
            await SimulateServerDelay();
            if (SetImmobilizerFails)
            {
                SetImmobilizerFails = false;
                return false;
            }

            IsImmobilizerEnabled = immobilizerEnabled;

            return IsImmobilizerEnabled.HasValue;
        }

        public async Task<bool?> GetImmobilizerState(int unitId)
        {
            await SimulateServerDelay();
            return IsImmobilizerEnabled;
        }

        /// <summary>
        /// The address is not stored: this always reports success, and HasEmailAddress below always
        /// reports false.
        /// </summary>
        public async Task<bool> SaveEmailAddress(string emailAddress)
        {
            await SimulateServerDelay();
            return true;
        }

        public async Task<bool> HasEmailAddress()
        {
            await SimulateServerDelay();
            return false;
        }
    }
}
