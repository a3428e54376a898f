// Stand-in for the Xamarin.Forms.Maps package: Position, a latitude/longitude pair. The app builds it
// from stored doubles (Models, GeoHelper, LocalStorageHelper), reads Latitude/Longitude, and uses
// new Position(0, 0) as a "no fix" value compared through != (CustomMap.UpdateMapLocation).
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        /// <summary>
        /// Latitude is clamped to [-90, 90] and longitude to [-180, 180].
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other)
        {
            return Latitude == other.Latitude && Longitude == other.Longitude;
        }

        public override bool Equals(object obj)
        {
            return obj is Position other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
            }
        }

        public static bool operator ==(Position left, Position right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Position left, Position right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"({Latitude}, {Longitude})";
        }
    }
}
