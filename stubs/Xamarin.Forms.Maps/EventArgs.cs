// Stand-in for the Xamarin.Forms.Maps package: the arguments of Map.MapClicked (HomeView.Map1_MapClicked)
// and Pin.MarkerClicked (HomeViewModel.Pin_MarkerClicked). The app subscribes to both and reads neither.
using System;

namespace Xamarin.Forms.Maps
{
    public class MapClickedEventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }
}
