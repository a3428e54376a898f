// Stand-in for Xamarin.Essentials.Location: a position as Geolocation reports it.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds only latitude and longitude, unlike the real class, which also carries Timestamp,
    /// Altitude and Accuracy.
    /// </summary>
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => $"{nameof(Latitude)}: {Latitude}, {nameof(Longitude)}: {Longitude}";
    }
}
