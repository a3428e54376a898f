using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Interfaces;
using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;

namespace Galdelin.Valroren.Pro.Core.Clients
{
    /// <summary>
    /// The tracking API under apiBaseUrl, called through RequestHelper (which adds the bearer
    /// token) with JSON bodies and answers in Json.NET's default form. Paths:
    /// <code>
    /// GET    /v1/Units                          -> Unit[]
    /// GET    /v1/Units/{unitId}                 -> Unit
    /// GET    /v1/Units/{unitId}/Dashboard       -> Dashboard
    /// GET    /v1/Units/{unitId}/Immobilizer     -> true, false or null
    /// PUT    /v1/Units/{unitId}/Immobilizer     body true or false
    /// GET    /v1/Rides?unitId={unitId}&amp;pageSize={pageSize}&amp;pageIndex={pageIndex} -> Ride[] (pageIndex from 1)
    /// PUT    /v1/Rides/{rideId}                 body Ride
    /// GET    /v1/Rides/{rideId}/Positions       -> UnitPosition[]
    /// GET    /v1/Messages?pageSize={pageSize}&amp;pageIndex={pageIndex} -> Message[] (pageIndex from 0)
    /// POST   /v1/Messages                       body Message -> Message
    /// PUT    /v1/Messages/{id}/IsRead           body true or false -> Message
    /// DELETE /v1/Messages/{id}                  -> Message
    /// GET    /v1/Geofences                      -> Geofence[]
    /// POST   /v1/Geofences                      body Geofence (Id 0 is new) -> Geofence
    /// DELETE /v1/Geofences/{geofenceId}
    /// GET    /v1/EventNotifications?unitCode={unitCode} -> EventNotification[]
    /// POST   /v1/EventNotifications             body EventNotification[] -> EventNotification[]
    /// PUT    /v1/EventNotifications             body EventNotification[] -> EventNotification[]
    /// DELETE /v1/EventNotifications             body int[] (ids)
    /// GET    /v1/EventPushNotifications?unitCode={unitCode} -> UnitEventViewModel[]
    /// POST   /v1/EventPushNotifications         body UnitEventViewModel[] -> the unit's whole UnitEventViewModel[]
    /// DELETE /v1/EventPushNotifications         body int[] (ids)
    /// GET    /v1/EnhancedSurveillances?unitCode={unitCode} -> EnhancedSurveillance or null
    /// POST   /v1/EnhancedSurveillances          body EnhancedSurveillance (Id 0 is new) -> EnhancedSurveillance
    /// GET    /v1/Companies/{company}            -> Company
    /// GET    /v1/TermsAndConditions             -> true or false
    /// POST   /v1/TermsAndConditions             (no body)
    /// GET    /v1/EmailAddress                   -> true or false
    /// PUT    /v1/EmailAddress                   body "address" (a JSON string)
    /// GET    /v1/AppVersions?appName={appName}&amp;os={os} -> "version" (a JSON string)
    /// GET    /v1/MaintenanceSchedules?appName={appName}&amp;language={language} -> MaintenanceSchedule or null
    /// </code>
    /// A call without an answer body returns true on any 2xx status. A failed call gives null,
    /// false or an empty result; a 401 answer also raises Unauthorized.
    /// </summary>
    public class ValrorenClient : IValrorenClient
    {
        private readonly LogHelper _logger;

        private readonly string _apiBaseUrl;

        public event EventHandler Unauthorized;

        public ValrorenClient(LogHelper logger, string apiBaseUrl)
        {
            _logger = logger;
            _apiBaseUrl = apiBaseUrl;
            // RequestHelper answers null on any error status; its hook is the only place that sees
            // the status, so a 401 from this API is raised as Unauthorized here.
            RequestHelper.HandleWebException = (webException, requestUrl) =>
            {
                if (requestUrl.StartsWith(_apiBaseUrl) && (webException.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.Log(LogType.Warning, "ValrorenClient/Unauthorized", "requestUrl:" + requestUrl);
                    RaiseUnauthorized();
                }

                return Task.CompletedTask;
            };
        }

        public void RaiseUnauthorized()
        {
            Unauthorized?.Invoke(this, EventArgs.Empty);
        }

        public async Task<Unit> GetUnit(int unitId)
        {
            return await Get<Unit>($"/v1/Units/{unitId}");
        }

        public async Task<IEnumerable<Unit>> GetUnits()
        {
            return await Get<IEnumerable<Unit>>("/v1/Units");
        }

        public async Task<Dashboard> GetDashboard(int unitId)
        {
            return await Get<Dashboard>($"/v1/Units/{unitId}/Dashboard");
        }

        public async Task<bool?> GetImmobilizerState(int unitId)
        {
            return await Get<bool?>($"/v1/Units/{unitId}/Immobilizer");
        }

        public async Task<bool> SetImmobilizer(int unitId, bool immobilizerEnabled)
        {
            return await RequestHelper.Put(Url($"/v1/Units/{unitId}/Immobilizer"), ToJson(immobilizerEnabled)) != null;
        }

        public async Task<IEnumerable<Ride>> GetRides(int unitId, int pageSize, int pageIndex)
        {
            return await Get<IEnumerable<Ride>>($"/v1/Rides?unitId={unitId}&pageSize={pageSize}&pageIndex={pageIndex}");
        }

        public async Task<bool> SetRideType(Ride ride)
        {
            return await RequestHelper.Put(Url($"/v1/Rides/{ride.Id}"), ToJson(ride)) != null;
        }

        public async Task<IEnumerable<UnitPosition>> GetPositions(Ride ride)
        {
            return await Get<IEnumerable<UnitPosition>>($"/v1/Rides/{ride.Id}/Positions");
        }

        public async Task<IEnumerable<Message>> GetMessages(int pageSize, int pageIndex)
        {
            return await Get<IEnumerable<Message>>($"/v1/Messages?pageSize={pageSize}&pageIndex={pageIndex}");
        }

        public async Task<Message> CreateMessage(Message message)
        {
            return FromJson<Message>(await RequestHelper.Post(Url("/v1/Messages"), ToJson(message)));
        }

        public async Task<Message> SetMessageRead(int id, bool isRead)
        {
            return FromJson<Message>(await RequestHelper.Put(Url($"/v1/Messages/{id}/IsRead"), ToJson(isRead)));
        }

        public async Task<Message> DeleteMessage(int id)
        {
            return FromJson<Message>(await RequestHelper.Delete(Url($"/v1/Messages/{id}")));
        }

        public async Task<IEnumerable<Geofence>> GetGeofences()
        {
            return await Get<IEnumerable<Geofence>>("/v1/Geofences");
        }

        public async Task<Geofence> SaveGeofence(Geofence geofence)
        {
            return FromJson<Geofence>(await RequestHelper.Post(Url("/v1/Geofences"), ToJson(geofence)));
        }

        public async Task<bool> DeleteGeofence(int geofenceId)
        {
            return await RequestHelper.Delete(Url($"/v1/Geofences/{geofenceId}")) != null;
        }

        public async Task<IEnumerable<EventNotification>> GetNotifications(string unitCode)
        {
            return await Get<IEnumerable<EventNotification>>($"/v1/EventNotifications?unitCode={Uri.EscapeDataString(unitCode)}");
        }

        public async Task<IEnumerable<EventNotification>> CreateEventNotifications(EventNotification[] eventNotifications)
        {
            return FromJson<IEnumerable<EventNotification>>(await RequestHelper.Post(Url("/v1/EventNotifications"), ToJson(eventNotifications)));
        }

        public async Task<IEnumerable<EventNotification>> UpdateEventNotifications(EventNotification[] eventNotifications)
        {
            return FromJson<IEnumerable<EventNotification>>(await RequestHelper.Put(Url("/v1/EventNotifications"), ToJson(eventNotifications)));
        }

        public async Task<bool> DeleteEventNotifications(int[] eventNotificationIds)
        {
            return await RequestHelper.Delete(Url("/v1/EventNotifications"), ToJson(eventNotificationIds)) != null;
        }

        public async Task<IEnumerable<UnitEventViewModel>> GetEventPushNotifications(string unitCode)
        {
            return await Get<IEnumerable<UnitEventViewModel>>($"/v1/EventPushNotifications?unitCode={Uri.EscapeDataString(unitCode)}");
        }

        public async Task<IEnumerable<UnitEventViewModel>> CreateEventPushNotifications(IEnumerable<UnitEventViewModel> viewModels)
        {
            return FromJson<IEnumerable<UnitEventViewModel>>(await RequestHelper.Post(Url("/v1/EventPushNotifications"), ToJson(viewModels)));
        }

        public async Task<bool> RemoveEventPushNotifications(int[] ids)
        {
            return await RequestHelper.Delete(Url("/v1/EventPushNotifications"), ToJson(ids)) != null;
        }

        public async Task<EnhancedSurveillance> GetEnhancedSurveillance(string unitCode)
        {
            return await Get<EnhancedSurveillance>($"/v1/EnhancedSurveillances?unitCode={Uri.EscapeDataString(unitCode)}");
        }

        public async Task<EnhancedSurveillance> SaveEnhancedSurveillance(EnhancedSurveillance enhancedSurveillance)
        {
            return FromJson<EnhancedSurveillance>(await RequestHelper.Post(Url("/v1/EnhancedSurveillances"), ToJson(enhancedSurveillance)));
        }

        public async Task<Company> GetCompany(string company)
        {
            return await Get<Company>($"/v1/Companies/{Uri.EscapeDataString(company)}");
        }

        /// <summary>
        /// An acceptance is also kept in LocalStorageHelper.HasAcceptedTandC, as DemoClient keeps
        /// it: the terms page reads that flag to offer Accept or Close.
        /// </summary>
        public async Task<bool> HasAcceptedTandC()
        {
            bool accepted = await Get<bool>("/v1/TermsAndConditions");
            if (accepted)
            {
                LocalStorageHelper.HasAcceptedTandC = true;
            }

            return accepted;
        }

        public async Task<bool> AcceptTandC()
        {
            bool accepted = await RequestHelper.Post(Url("/v1/TermsAndConditions")) != null;
            if (accepted)
            {
                LocalStorageHelper.HasAcceptedTandC = true;
            }

            return accepted;
        }

        public async Task<bool> HasEmailAddress()
        {
            return await Get<bool>("/v1/EmailAddress");
        }

        public async Task<bool> SaveEmailAddress(string emailAddress)
        {
            return await RequestHelper.Put(Url("/v1/EmailAddress"), ToJson(emailAddress)) != null;
        }

        public async Task<string> GetRequiredAppVersion(string appName, string os)
        {
            return await Get<string>($"/v1/AppVersions?appName={Uri.EscapeDataString(appName)}&os={Uri.EscapeDataString(os)}");
        }

        public async Task<MaintenanceSchedule> GetMaintenance(string appName, string language)
        {
            return await Get<MaintenanceSchedule>($"/v1/MaintenanceSchedules?appName={Uri.EscapeDataString(appName)}&language={Uri.EscapeDataString(language)}");
        }

        private string Url(string path)
        {
            return _apiBaseUrl + path;
        }

        private async Task<T> Get<T>(string path)
        {
            return FromJson<T>(await RequestHelper.Get(Url(path)));
        }

        private static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// A failed call (null) or an empty body gives the default of T.
        /// </summary>
        private static T FromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
