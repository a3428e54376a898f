/*
 * Two push demo actions with implicit values zero and one.
 */
namespace Galdelin.Valroren.Pro.Core.PushNotifications.Enums
{
    public enum PushDemoAction
    {
        ActionA,
        ActionB
    }
}
