/*
 * Describes one outgoing push notification as the JSON body that SendNotification posts; tags and
 * data start empty rather than null, so a fresh request serializes them as [] and {}.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Models
{
    public class NotificationRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("applabel")]
        public string AppLabel { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; } = Array.Empty<string>();

        [JsonProperty("data")]
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }
}
