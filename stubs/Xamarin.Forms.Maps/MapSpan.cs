// Stand-in for the Xamarin.Forms.Maps package: MapSpan, a map region given by its centre and radius.
// The app builds it with MapSpan.FromCenterAndRadius for Map.MoveToRegion, reads Center and Radius
// from Map.VisibleRegion, and compares VisibleRegion with null through != (GeofenceDetailsPage).
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan : IEquatable<MapSpan>
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }

        public bool Equals(MapSpan other)
        {
            if (other is null)
            {
                return false;
            }
            return Center == other.Center && Radius.Equals(other.Radius);
        }

        public override bool Equals(object obj)
        {
            return obj is MapSpan other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Center.GetHashCode() * 397) ^ Radius.GetHashCode();
            }
        }

        /// <summary>
        /// Null-safe: the app compares Map.VisibleRegion, which is null until the map has a region,
        /// with null.
        /// </summary>
        public static bool operator ==(MapSpan left, MapSpan right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MapSpan left, MapSpan right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return $"{Center} r={Radius}";
        }
    }
}
