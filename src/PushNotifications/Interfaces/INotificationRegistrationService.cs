/*
 * HasRegistrations returns bool?, so callers must handle null as well as true and false; the other
 * bool results report success.
 */
using Galdelin.Valroren.Pro.Core.PushNotifications.Models;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.PushNotifications.Interfaces
{
    public interface INotificationRegistrationService
    {
        Task DeregisterDeviceAsync();
        Task<bool?> HasRegistrations();
        Task<bool> RefreshRegistrationAsync();
        Task<bool> SendNotification(NotificationRequest notification);
    }
}
