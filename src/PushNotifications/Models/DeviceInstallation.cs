/*
 * Carries one device's push registration as the JSON body that NotificationRegistrationService
 * PUTs to the installations endpoint; after a successful PUT, its PushChannel is cached as the
 * device token.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Models
{
    public class DeviceInstallation
    {
        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("pushChannel")]
        public string PushChannel { get; set; }

        [JsonProperty("applabel")]
        public string AppLabel { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
