/*
 * Spherical geometry for map positions. DistanceTo gives the great-circle distance between two
 * points using the spherical law of cosines. MaxDistance feeds it the two opposite corners of the
 * bounding box around a set of positions. GetCenter averages positions as 3D unit vectors.
 * Distances are computed in statute miles and then converted through the UnitOfLength passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class GeoHelper
    {
        /// <summary>
        /// Returns the diagonal of the positions' bounding box in kilometres, measured from the
        /// south-west corner to the north-east corner. Null, empty or single-position input returns
        /// a fixed 10. For (0,0) and (1,1) the diagonal is about 157 km.
        /// </summary>
        public static double MaxDistance(IEnumerable<Position> positions)
        {
            if (positions == null || !positions.Any() || positions.Count() == 1) return 10;

            var northeastLat = positions.Max(x => x.Latitude);
            var northeastLon = positions.Max(x => x.Longitude);
            var southwestLat = positions.Min(x => x.Latitude);
            var southwestLon = positions.Min(x => x.Longitude);
            var southwest = new Position(southwestLat, southwestLon);
            var northeast = new Position(northeastLat, northeastLon);
            return DistanceTo(southwest, northeast, UnitOfLength.Kilometers);
        }

        public static double DistanceTo(Position baseCoordinates, Position targetCoordinates, UnitOfLength unitOfLength)
        {
            var baseRad = Math.PI * baseCoordinates.Latitude / DegreesInHalfCircle;
            var targetRad = Math.PI * targetCoordinates.Latitude / DegreesInHalfCircle;
            var theta = baseCoordinates.Longitude - targetCoordinates.Longitude;
            var thetaRad = Math.PI * theta / DegreesInHalfCircle;
            var tmpDist =
              Math.Sin(baseRad) * Math.Sin(targetRad) +
              Math.Cos(baseRad) * Math.Cos(targetRad) * Math.Cos(thetaRad);

            // Rounding can push the cosine just past 1 for identical or very close points, so it
            // is capped at 1 before Acos, which would return NaN past it.
            tmpDist = Math.Acos(Math.Min(tmpDist, 1));
            tmpDist = tmpDist * DegreesInHalfCircle / Math.PI;
            // Example: two equator points 1° of longitude apart give an arc of 1°. That is 60
            // nautical miles, or 69.09 statute miles, which becomes about 111.2 km for Kilometers.
            tmpDist = tmpDist * NauticalMilesPerDegree * MilesPerNauticalMile;
            return unitOfLength.ConvertFromMiles(tmpDist);
        }


        /// <summary>
        /// Averages the positions as unit vectors on the sphere and turns the mean vector back into
        /// latitude and longitude, so (0,0) and (0,90) give (0,45). With no positions the sums are
        /// divided by zero and both coordinates come out NaN.
        /// </summary>
        public static Position GetCenter(IEnumerable<Position> positions)
        {
            double x = 0, y = 0, z = 0;
            foreach(var position in positions)
            {
                var lat = position.Latitude * Math.PI / DegreesInHalfCircle;
                var lon = position.Longitude * Math.PI / DegreesInHalfCircle;
                x += Math.Cos(lat) * Math.Cos(lon);
                y += Math.Cos(lat) * Math.Sin(lon);
                z += Math.Sin(lat);
            }
            var total = positions.Count();
            x = x / total;
            y = y / total;
            z = z / total;
            var centralLongitude = Math.Atan2(y, x);
            var centralSquareRoot = Math.Sqrt(x * x + y * y);
            var centralLatitude = Math.Atan2(z, centralSquareRoot);
            return new Position(centralLatitude * DegreesInHalfCircle / Math.PI, centralLongitude * DegreesInHalfCircle / Math.PI);
        }

        private const double MilesPerNauticalMile = 1.1515;
        private const double NauticalMilesPerDegree = 60;
        private const double DegreesInHalfCircle = 180.0;
    }
}
