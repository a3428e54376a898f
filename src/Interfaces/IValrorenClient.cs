/*
 * Declares the asynchronous client contract used for units, rides, positions, messages, geofences,
 * event and push notifications, surveillance, dashboards, app version and maintenance checks, and
 * the immobilizer. Every data call returns a Task, so callers await each result. The Unauthorized
 * event lets listeners react whenever RaiseUnauthorized is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Interfaces
{
    public interface IValrorenClient
    {
        event EventHandler Unauthorized;
        /// <summary>
        /// A C# event can only be invoked inside its declaring type, so this method gives code
        /// holding only the interface a way to fire Unauthorized.
        /// </summary>
        void RaiseUnauthorized();

        Task<Models.Unit> GetUnit(int unitId);
        Task<IEnumerable<Models.Unit>> GetUnits();
        Task<bool> AcceptTandC();
        Task<bool> HasAcceptedTandC();
        Task<Models.Company> GetCompany(string company);
        Task<bool> SaveEmailAddress(string emailAddress);
        Task<bool> HasEmailAddress();

        /// <summary>
        /// Rides are fetched a page at a time, with pageSize and pageIndex selecting the slice.
        /// </summary>
        Task<IEnumerable<Models.Ride>> GetRides(int unitId, int pageSize, int pageIndex);
        /// <summary>
        /// Units are addressed by an integer id in some calls and by a string code in others.
        /// </summary>
        Task<IEnumerable<Models.EventNotification>> GetNotifications(string unitCode);
        Task<bool> SetRideType(Models.Ride ride);

        Task<IEnumerable<Models.UnitPosition>> GetPositions(Models.Ride ride);

        Task<IEnumerable<Models.Message>> GetMessages(int pageSize, int pageIndex);
        Task<Models.Message> SetMessageRead(int id, bool isRead);
        Task<Models.Message> DeleteMessage(int id);
        Task<Models.Message> CreateMessage(Models.Message message);

        Task<IEnumerable<Models.Geofence>> GetGeofences();
        Task<Models.Geofence> SaveGeofence(Models.Geofence geofence);
        Task<bool> DeleteGeofence(int geofenceId);
        /// <summary>
        /// The notification batch calls take arrays, so several items are handled in one call.
        /// </summary>
        Task<IEnumerable<Models.EventNotification>> CreateEventNotifications(Models.EventNotification[] eventNotifications);
        Task<IEnumerable<Models.EventNotification>> UpdateEventNotifications(Models.EventNotification[] eventNotifications);
        Task<bool> DeleteEventNotifications(int[] eventNotificationIds);
        Task<IEnumerable<Models.UnitEventViewModel>> GetEventPushNotifications(string unitCode);

        Task<IEnumerable<Models.UnitEventViewModel>> CreateEventPushNotifications(IEnumerable<Models.UnitEventViewModel> viewModels);
        Task<bool> RemoveEventPushNotifications(int[] ids);

        Task<Models.EnhancedSurveillance> GetEnhancedSurveillance(string unitCode);
        Task<Models.EnhancedSurveillance> SaveEnhancedSurveillance(Models.EnhancedSurveillance enhancedSurveillance);
        Task<Models.Dashboard> GetDashboard(int unitId);
        Task<string> GetRequiredAppVersion(string appName, string os);
        Task<Models.MaintenanceSchedule> GetMaintenance(string appName, string language);

        Task<bool> SetImmobilizer(int unitId, bool immobilizerEnabled);
        /// <summary>
        /// The nullable result allows a value that is neither true nor false, so callers must
        /// handle null.
        /// </summary>
        Task<bool?> GetImmobilizerState(int unitId);
    }
}
