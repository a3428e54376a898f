// Stand-in for the Xamarin.Forms.Maps package: Distance, a length in metres. The app creates it with
// new Distance(meters), Distance.FromMeters and Distance.FromKilometers, and reads Meters
// (GeofenceDetailsPage, CustomMap).
using System;

namespace Xamarin.Forms.Maps
{
    public struct Distance : IEquatable<Distance>
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000.0);
        }

        public bool Equals(Distance other)
        {
            return Meters == other.Meters;
        }

        public override bool Equals(object obj)
        {
            return obj is Distance other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Meters.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Meters} m";
        }
    }
}
