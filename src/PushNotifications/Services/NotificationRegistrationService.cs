/*
 * Keeps this device's push registration on the backend in step with a token and tag list cached in
 * SecureStorage. RegisterDeviceAsync is the only method that stores into that cache, and only
 * after a non-null reply to its PUT; refresh, subscribe and unsubscribe all rebuild the tag list
 * from the cache and call it. Deregistering deletes the installation and clears both entries, so a
 * later refresh registers again with no tags.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using Galdelin.Valroren.Pro.Core.PushNotifications.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Services
{
    public class NotificationRegistrationService : INotificationRegistrationService
    {
        private const string RequestUrl = "/v1/PushNotifications/PushNotification";
        /// <summary>
        /// SecureStorage keys: the push channel last registered successfully, and that
        /// registration's tags as a JSON string array.
        /// </summary>
        private const string CachedDeviceTokenKey = "cached_device_token";
        private const string CachedTagsKey = "cached_tags";

        private readonly string notificationUrl;

        private IDeviceInstallationService _deviceInstallationService;
        public NotificationRegistrationService(string baseApiUri)
        {
            notificationUrl = baseApiUri + RequestUrl;
        }
        /// <summary>
        /// Resolved from ServiceContainer on first use and then kept; if no
        /// IDeviceInstallationService was registered by then, Resolve throws KeyNotFoundException.
        /// </summary>
        private IDeviceInstallationService DeviceInstallationService => _deviceInstallationService ?? (_deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>());
        public async Task DeregisterDeviceAsync()
        {
            try
            {
                var cachedToken = await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false);
                // No cached token means nothing is registered from this device, so no request is
                // sent.
                if (cachedToken == null) return;

                var deviceId = DeviceInstallationService?.GetDeviceId();
                // A blank device ID throws here; the catch below logs it, so this method does not
                // throw to its caller.
                if (string.IsNullOrWhiteSpace(deviceId))
                    throw new Exception("Unable to resolve an ID for the device.");
                var result = await RequestHelper.Delete(notificationUrl + "/installations/" + deviceId + "/" + Core.App.Label);
                if (result != null)
                {
                    App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(DeregisterDeviceAsync)}", $"Device successfully Deregistered.");
                    // Both keys are cleared only after a non-null reply, keeping the cache in step
                    // with the server; a failed delete leaves them, so the next call tries again.
                    SecureStorage.Remove(CachedDeviceTokenKey);
                    SecureStorage.Remove(CachedTagsKey);
                }
                else
                {
                    App.Logger.Log(LogType.Warning, $"{nameof(NotificationRegistrationService)}.{nameof(DeregisterDeviceAsync)}", $"PushNotification DeRegistration failed, see exceptions in RequestHelper for details and check PostData.");

                }
            }
            catch (Exception x)
            {
                App.Logger.LogException($"{nameof(NotificationRegistrationService)}.{nameof(DeregisterDeviceAsync)}", x);

            }
        }

        public async Task<bool> SendNotification(NotificationRequest notification)
        {
            // The caller's AppLabel is overwritten, modifying the caller's object in place.
            notification.AppLabel = Core.App.Label;
            var serializedContent = JsonConvert.SerializeObject(notification);
            // True when RequestHelper.Post returns non-null; exceptions from serialization or the
            // request are not caught in this method.
            return (await RequestHelper.Post(notificationUrl + "/requests", serializedContent, true) != null);
        }


        public async Task<bool> RefreshRegistrationAsync()
        {
            try
            {
                var cachedToken = await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false);
                // Valid only if a token is cached, the installation service has a non-blank token,
                // and the two are equal; a changed push token therefore forces a new registration.
                bool tokenIsValid = !string.IsNullOrWhiteSpace(cachedToken) && !string.IsNullOrWhiteSpace(DeviceInstallationService.Token) && cachedToken == DeviceInstallationService.Token;
                // A matching token is still checked with the server; only a literal "true" reply
                // skips re-registering.
                if (tokenIsValid) tokenIsValid = await IsRegistered();

                if (tokenIsValid)
                {
                    App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(RefreshRegistrationAsync)}", $"Device already registered.");
                    return true;
                }
                // Re-registers with the cached tags, or none if no tags were cached, so a refresh
                // keeps earlier subscriptions.
                var tags = await GetTags();

                return await RegisterDeviceAsync(tags);

            }
            catch (Exception e)
            {
                App.Logger.LogException($"{nameof(NotificationRegistrationService)}.{nameof(RefreshRegistrationAsync)}2", e); return false;
            }
        }
        /// <summary>
        /// Null when no token is cached or the reply is neither "true" nor "false"; otherwise the
        /// reply as a bool. This query carries only the app label, not the device ID.
        /// </summary>
        public async Task<bool?> HasRegistrations()
        {
            var cachedToken = await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false);
            if (cachedToken == null) return null;

            var result = await RequestHelper.Get(notificationUrl + "/installations/" + Core.App.Label);
            if (result == "true") { App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(HasRegistrations)}", $"User has other installations registered."); return true; }
            if (result == "false") { App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(HasRegistrations)}", $"User has no other installations registered."); return false; }
            App.Logger.Log(LogType.Exception, $"{nameof(NotificationRegistrationService)}.{nameof(HasRegistrations)}", $"An error occured.");
            return null;
        }
        public async Task<bool> SubscribeToTag(string tag)
        {
            var tags = (await GetTags()).ToList();
            // A tag already cached returns false with no request; otherwise the whole list is
            // sent, e.g. cached ["news"] plus "alerts" PUTs both tags.
            if (tags.Contains(tag)) return false;
            tags.Add(tag);
            return await RegisterDeviceAsync(tags.ToArray());
        }
        public async Task<bool> UnsubscribeFromTag(string tag)
        {
            var tags = (await GetTags()).ToList();
            // A tag not cached returns false with no request; removing the last tag re-registers
            // with an empty list.
            if (!tags.Contains(tag)) return false;
            tags.Remove(tag);
            return await RegisterDeviceAsync(tags.ToArray());
        }

        private async Task<bool> RegisterDeviceAsync(params string[] tags)
        {
            var deviceInstallation = DeviceInstallationService?.GetDeviceInstallation(tags);
            deviceInstallation.AppLabel = Core.App.Label;
            string serializedContent = null;
            // Serialization runs on a thread-pool thread; the closure writes serializedContent,
            // which is read only after the await completes.
            await Task.Run(() => serializedContent = JsonConvert.SerializeObject(deviceInstallation)).ConfigureAwait(false);
            if ((await RequestHelper.Put(notificationUrl + "/installations", serializedContent)) != null)
            {
                // The push channel sent is cached as the token that RefreshRegistrationAsync later
                // compares with DeviceInstallationService.Token.
                await SecureStorage.SetAsync(CachedDeviceTokenKey, deviceInstallation.PushChannel).ConfigureAwait(false);
                await SecureStorage.SetAsync(CachedTagsKey, JsonConvert.SerializeObject(tags));
                App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(RegisterDeviceAsync)}", $"Device successfully registered.");

                return true;
            }

            App.Logger.Log(LogType.Warning, $"{nameof(NotificationRegistrationService)}.{nameof(RegisterDeviceAsync)}", $"PushNotification Registration failed, see exceptions in RequestHelper for details and check PostData.");

            return false;
        }
        private async Task<bool> IsRegistered()
        {
            var cachedToken = await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false);
            if (cachedToken == null) { return false; }

            var deviceId = DeviceInstallationService?.GetDeviceId();
            if (string.IsNullOrWhiteSpace(deviceId))
                throw new Exception("Unable to resolve an ID for the device.");
            var result = await RequestHelper.Get(notificationUrl + "/installations/" + deviceId + "/" + Core.App.Label);
            // Any reply other than the literal "true", including null, counts as not registered.
            if (result == "true") { App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(IsRegistered)}", $"Device is registered."); return true; }
            App.Logger.Log(LogType.Info, $"{nameof(NotificationRegistrationService)}.{nameof(IsRegistered)}", $"Device is not registered.");
            return false;
        }
        private async Task<string[]> GetTags()
        {
            var tagsString = await SecureStorage.GetAsync(CachedTagsKey).ConfigureAwait(false);

            // An absent or empty stored value yields an empty array rather than null.
            string[] cachedTags = new string[] { };
            if (!string.IsNullOrEmpty(tagsString))
            {
                cachedTags = JsonConvert.DeserializeObject<string[]>(tagsString);
            }
            return cachedTags;
        }
    }
}
