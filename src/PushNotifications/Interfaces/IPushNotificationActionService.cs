using System;
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces
{
    public interface IPushNotificationActionService
    {
        /// <summary>
        /// Called with the notification data and whether its action should be handled.
        /// </summary>
        Action<Dictionary<string, string>, bool> PushNotificationReceived { get; set; }
    }
}
