// Stand-in for the Xamarin.Forms.Maps package: Map, the map view the app subclasses as CustomMap
// (Controls/CustomMap.cs) and places in HomeView, GeofenceDetailsPage and RouteDetailsPage. The app adds
// and removes Pins and MapElements, sets MapType and IsShowingUser, calls MoveToRegion, watches
// PropertyChanged for "VisibleRegion" and subscribes to MapClicked. There is no renderer, so
// MoveToRegion itself reports the new VisibleRegion, and SendMapClicked lets the head or a test tap the
// map the way the renderer would.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        private readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        private readonly ObservableCollection<MapElement> mapElements = new ObservableCollection<MapElement>();
        private MapSpan visibleRegion;

        public Map()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            pins.CollectionChanged += Pins_CollectionChanged;
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<Pin> Pins => pins;

        public IList<MapElement> MapElements => mapElements;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>
        /// The region the map shows; null until the first MoveToRegion. Setting it to a different
        /// region raises PropertyChanged("VisibleRegion").
        /// </summary>
        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                if (visibleRegion == value)
                {
                    return;
                }
                OnPropertyChanging(nameof(VisibleRegion));
                visibleRegion = value;
                OnPropertyChanged(nameof(VisibleRegion));
            }
        }

        /// <summary>
        /// Moves the map to the region at once; without a renderer the camera has arrived as soon as
        /// it is asked to move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }
            VisibleRegion = mapSpan;
        }

        /// <summary>
        /// A tap on the map at the given position, as the renderer would report it.
        /// </summary>
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }

        /// <summary>
        /// A pin needs a Label to be shown on the map; the item is already in the list when this
        /// throws.
        /// </summary>
        private void Pins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Cast<Pin>().Any(pin => pin.Label == null))
            {
                throw new ArgumentException("Pin must have a Label to be added to a map");
            }
        }
    }
}
