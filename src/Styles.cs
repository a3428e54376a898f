using System;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core
{
    /// <summary>
    /// The app's colours, used from XAML through x:Static and from code. RedHex comes before Red
    /// because static fields are set in the order they are written.
    /// </summary>
    public static class Styles
    {
        public static readonly string RedHex = "#D62828";

        public static readonly Color BrandColor = Color.FromHex("#005B96");
        public static readonly Color ButtonColor = Color.FromHex("#005B96");
        public static readonly Color ActivityIndicatorColor = Color.FromHex("#005B96");
        public static readonly Color LoginRingColor = Color.FromHex("#005B96");
        public static readonly Color BorderColor = Color.FromHex("#D0D7DE");
        public static readonly Color TextColor = Color.FromHex("#1D3557");
        public static readonly Color TextColorDark = Color.FromHex("#1D3557");
        public static readonly Color TextColorLight = Color.White;
        public static readonly Color SubTextColor = Color.FromHex("#6C7A89");
        public static readonly Color TextOnBrandColor = Color.White;
        public static readonly Color RoundButtonTextColor = Color.White;
        public static readonly Color Green = Color.FromHex("#2E9E44");
        public static readonly Color Orange = Color.FromHex("#F39C12");
        public static readonly Color Red = Color.FromHex(RedHex);
        public static readonly Color TripBusinessColor = Color.FromHex("#3A86FF");
        public static readonly Color TripCommutingColor = Color.FromHex("#8338EC");
        public static readonly Color TripPrivateColor = Color.FromHex("#FF9F1C");
        public static readonly Color TripUnassignedColor = Color.FromHex("#ADB5BD");

        /// <summary>
        /// Puts an alpha in front of a hex colour: WithOpacity("#D62828", 40) gives "#66D62828".
        /// </summary>
        public static string WithOpacity(string hex, int percent)
        {
            return "#" + ((int)Math.Round(percent * 2.55)).ToString("X2") + hex.TrimStart('#');
        }
    }
}
