/*
 * Push notification action types: Message is 0 and PriveZakelijk is 1.
 */
namespace Galdelin.Valroren.Frontend.Api.Models.PushNotifications
{
    public enum ActionType
    {
        Message,
        PriveZakelijk,
    }
}
