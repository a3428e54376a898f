// Stand-in for the Xamarin.Forms.Maps package: the shapes drawn on the map. GeofenceDetailsPage adds two
// Circles (Center, Radius, StrokeColor, StrokeWidth, FillColor) and CustomMap reads the first one's
// Center; RouteDetailsPage adds a Polyline and appends Positions to its Geopath one by one.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class MapElement : Element
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(MapElement), Color.Default);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(MapElement), 5f);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }
    }

    public class Circle : MapElement
    {
        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create(nameof(Center), typeof(Position), typeof(Circle), default(Position));

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(Distance), typeof(Circle), default(Distance));

        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Default);

        public Position Center
        {
            get => (Position)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public Distance Radius
        {
            get => (Distance)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
    }

    public class Polyline : MapElement
    {
        private readonly ObservableCollection<Position> geopath = new ObservableCollection<Position>();

        /// <summary>
        /// Each change to the path raises PropertyChanged("Geopath"), so whoever draws the line sees
        /// it grow.
        /// </summary>
        public Polyline()
        {
            geopath.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(Geopath));
        }

        public IList<Position> Geopath => geopath;
    }
}
