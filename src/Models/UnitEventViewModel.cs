/*
 * Wraps an Event with an optional push notification subscription.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class UnitEventViewModel
    {
        public Event Event { get; set; }
        public EventPushNotification Notification { get; set; }

        /// <summary>
        /// Selection is derived, so assigning null to Notification deselects the event.
        /// </summary>
        public bool IsSelected => Notification != null;

        public UnitEventViewModel(Event @event)
        {
            Event = @event;
        }
    }
}
