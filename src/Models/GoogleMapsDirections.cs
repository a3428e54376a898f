/*
 * Lowercase and snake_case property names mirror the JSON fields of a Google Maps Directions
 * response, so a name-matching deserializer can fill the tree from Root through routes, legs and
 * steps down to each start location. Only part of the response is modeled: a Leg keeps its
 * distance and steps, and a Step keeps only its start location.
 */
using System.Collections.Generic;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Northeast
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Southwest
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Bounds
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Distance
    {
        public string text { get; set; }
        /// <summary>
        /// In the Directions API, value is in metres and text is a formatted label.
        /// </summary>
        public int value { get; set; }
    }

    public class Duration
    {
        public string text { get; set; }
        /// <summary>
        /// In the Directions API, value is in seconds and text is a formatted label.
        /// </summary>
        public int value { get; set; }
    }

    public class EndLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class StartLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Polyline
    {
        /// <summary>
        /// points is a Google encoded polyline string, not a list of coordinates.
        /// </summary>
        public string points { get; set; }
    }

   

    public class OverviewPolyline
    {
        public string points { get; set; }
    }

    public class Step
    {
        public StartLocation start_location { get; set; }
    }

    public class Leg
    {
        public Distance distance { get; set; }
        public List<Step> steps { get; set; }
    }

    public class Route
    {
        public List<Leg> legs { get; set; }
    }

    public class Root
    {
        public List<Route> routes { get; set; }
    }
}
