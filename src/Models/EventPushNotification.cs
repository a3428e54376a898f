/*
 * Links an event code and unit code to a user id, plus a label.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class EventPushNotification : BaseModel
    {
        public string EventCode { get; set; }
        public int UserId { get; set; }
        public string UnitCode { get; set; }
        public string AppLabel { get; set; }
    }
}
