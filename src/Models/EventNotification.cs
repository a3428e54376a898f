/*
 * A per-unit event notification setting: geofence id, enable flag, frequency and type are plain
 * integers; setters raise no change events.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class EventNotification : BaseModel
    {
        public string EventCode { get; set; }
        public string UnitCode { get; set; }
        public int GeofenceId { get; set; }
        public bool IsEnabled { get; set; }
        public int MaxFrequency { get; set; }
        public int NotificationType { get; set; }
        public string AppLabel { get; set; }
    }
}
