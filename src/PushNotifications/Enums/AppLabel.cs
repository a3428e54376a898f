/*
 * Three app labels with implicit values counting from zero in declaration order.
 */
namespace Galdelin.Valroren.Pro.Core.PushNotifications.Enums
{
    public enum AppLabel
    {
        Galdelin,
        TorleNia,
        PrilaDex
    }
}
