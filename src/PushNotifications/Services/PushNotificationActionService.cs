/*
 * Holds one settable callback that takes a notification's string data and a flag; this class never
 * calls it.
 */
using Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces;
using System;
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Services
{
    public class PushNotificationActionService : IPushNotificationActionService
    {
        public Action<Dictionary<string, string>, bool> PushNotificationReceived { get; set; }
    }
}
