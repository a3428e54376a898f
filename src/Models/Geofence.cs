using Newtonsoft.Json;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Models
{
	/// <summary>
	/// Lat and Lon are the serialized centre; Radius is an int.
	/// </summary>
	public class Geofence : BaseModel
	{
        public string Name { get; set; }

        public double Lat { get; set; }

        public double Lon { get; set; }

        public int Radius { get; set; }

        public string Address { get; set; }

        public bool IsActive { get; set; }

        public EventNotification[] EventNotifications { get; set; }

        /// <summary>
        /// Excluded from JSON and rebuilt from Lat and Lon on each read, so it always follows them;
        /// setting it writes Lat and Lon.
        /// </summary>
        [JsonIgnore]
        public Position Position { get { return new Position(Lat, Lon); } set { Lat = value.Latitude; Lon = value.Longitude; } }
	}
}
