namespace Galdelin.Valroren.Pro.Core.Models
{
    /// <summary>
    /// An event a user can subscribe to per unit; Code is what a push subscription stores.
    /// </summary>
    public class Event
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
