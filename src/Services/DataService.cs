/*
 * Wraps an IValrorenClient behind internal methods grouped by feature area. No member adds
 * caching, retries or error handling, so an exception from the client surfaces unchanged when the
 * caller awaits the wrapper.
 */
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Galdelin.Valroren.Pro.Core.Services
{
    /// <summary>
    /// Thin pass-through to the remote client. Every member awaits the matching IValrorenClient
    /// call with the same arguments and returns its result unchanged.
    /// </summary>
    internal class DataService
    {
        /// <summary>
        /// Internal and readonly: code in this assembly can use the client directly, but it cannot
        /// be swapped after construction.
        /// </summary>
        internal readonly IValrorenClient Remote;
        
        internal DataService(IValrorenClient remoteRepository)
        {
            // The client is stored as given and used by every member below.
            Remote = remoteRepository;
        }

        #region Units

        /// <summary>
        /// Because each wrapper is async and awaits, even an exception the client throws before
        /// returning its task is captured in the wrapper's task and rethrown at the caller's await.
        /// </summary>
        internal async Task<IEnumerable<Unit>> GetUnits() => await Remote.GetUnits();
        internal async Task<Unit> GetUnit(int unitId) => await Remote.GetUnit(unitId);
        #endregion

        #region Rides


        /// <summary>
        /// pageSize and pageIndex pass through untouched; this class does not check their range or
        /// decide where counting starts.
        /// </summary>
        internal async Task<IEnumerable<Ride>> GetRides(int unitId, int pageSize, int pageIndex) => await Remote.GetRides(unitId, pageSize, pageIndex);
        internal async Task<bool> SetRideType(Ride ride) => await Remote.SetRideType(ride);
        /// <summary>
        /// Changes the immobilizer through the backend;
        /// BluetoothService.SendImmobilizerCommandAsync is the separate path that writes the
        /// command to the unit over Bluetooth.
        /// </summary>
        internal async Task<bool> SetImmobilizer(int unitId, bool immobilizerEnabled) => await Remote.SetImmobilizer(unitId, immobilizerEnabled);
        /// <summary>
        /// The nullable result is passed on as is, so callers must handle a null state as well as
        /// true and false.
        /// </summary>
        internal async Task<bool?> GetImmobilizerState(int unitId) => await Remote.GetImmobilizerState(unitId);
        internal async Task<IEnumerable<UnitPosition>> GetPositions(Ride ride) => await Remote.GetPositions(ride);

        #endregion

        #region Terms and Conditions

        internal async Task<bool> AcceptTandC() => await Remote.AcceptTandC();
        internal async Task<bool> HasAcceptedTandC() => await Remote.HasAcceptedTandC();

        #endregion

        #region Campany

        internal async Task<Company> GetCompany(string company) => await Remote.GetCompany(company);

        #endregion

        #region E-Mail

        internal async Task<bool> SaveEmailAddress(string emailAddress) => await Remote.SaveEmailAddress(emailAddress);

        internal async Task<bool> HasEmailAddress() => await Remote.HasEmailAddress();

        #endregion

        #region Messages

        internal async Task<IEnumerable<Message>> GetMessages(int pageSize, int pageIndex) => await Remote.GetMessages(pageSize, pageIndex);
        internal async Task<Message> SetMessageRead(int id, bool isRead) => await Remote.SetMessageRead(id, isRead);
        internal async Task<Message> DeleteMessage(int id) => await Remote.DeleteMessage(id);
        internal async Task<Message> CreateMessage(Message message) => await Remote.CreateMessage(message);

        #endregion

        #region GeoFence

        internal async Task<IEnumerable<Geofence>> GetGeofences() => await Remote.GetGeofences();
        internal async Task<IEnumerable<EventNotification>> GetNotifications(string unitCode) => await Remote.GetNotifications(unitCode);
        internal async Task<Geofence> SaveGeofence(Geofence geofence) => await Remote.SaveGeofence(geofence);
        /// <summary>
        /// The one member that does not forward its argument unchanged: only geofence.Id reaches
        /// the client, so the geofence itself must not be null.
        /// </summary>
        internal async Task<bool> DeleteGeofence(Geofence geofence) => await Remote.DeleteGeofence(geofence.Id);

        #endregion

        #region PushNotifications

        /// <summary>
        /// The array goes to the client as a whole; this class does not split, check or
        /// de-duplicate it.
        /// </summary>
        internal async Task<IEnumerable<EventNotification>> CreateEventNotifications(EventNotification[] eventNotifications) => await Remote.CreateEventNotifications(eventNotifications);
        internal async Task<IEnumerable<EventNotification>> UpdateEventNotifications(EventNotification[] eventNotifications) => await Remote.UpdateEventNotifications(eventNotifications);

        internal async Task<bool> DeleteEventNotifications(int[] eventNotificationIds) => await Remote.DeleteEventNotifications(eventNotificationIds);

        #endregion

        #region EventPushNotifications

        /// <summary>
        /// Unlike the other members, works with UnitEventViewModel objects, which the client sends
        /// and receives directly.
        /// </summary>
        internal async Task<IEnumerable<UnitEventViewModel>> GetEventPushNotifications(string unitCode) => await Remote.GetEventPushNotifications(unitCode);
        internal async Task<IEnumerable<UnitEventViewModel>> CreateEventPushNotifications(IEnumerable<UnitEventViewModel> viewModels) => await Remote.CreateEventPushNotifications(viewModels);
        internal async Task<bool> RemoveEventPushNotifications(int[] ids) => await Remote.RemoveEventPushNotifications(ids);

        #endregion

        #region Enhanced Surveillence

        internal async Task<EnhancedSurveillance> GetEnhancedSurveillance(string unitCode) => await Remote.GetEnhancedSurveillance(unitCode);
        internal async Task<EnhancedSurveillance> SaveEnhancedSurveillance(EnhancedSurveillance enhancedSurveillance) => await Remote.SaveEnhancedSurveillance(enhancedSurveillance);


        #endregion

        #region Dashboard

        internal async Task<Dashboard> GetDashboard(int unitId) => await Remote.GetDashboard(unitId);

        #endregion

        #region FTI

        /// <summary>
        /// Both strings pass through as given; comparing the returned version with the running app
        /// is left to the caller.
        /// </summary>
        internal async Task<string> GetRequiredAppVersion(string appName, string os) => await Remote.GetRequiredAppVersion(appName, os);

        #endregion

        #region Maintenance

        internal async Task<MaintenanceSchedule> GetMaintenance(string appName, string language) => await Remote.GetMaintenance(appName, language);

        #endregion


    }
}
