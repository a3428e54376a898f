// Stand-in for the Xamarin.Forms.Maps package: Pin, a marker on the map, subclassed by the app as
// CustomPin. The app sets Type, Position, Label and Address, subscribes to MarkerClicked and reads the
// sender's BindingContext (HomeViewModel), and finds pins in Map.Pins and in its ObservableCollection of
// CustomPin with Contains/Remove (CustomMap, HomeViewModel); those use Equals, which compares Label,
// Position, Type and Address, so any equal pin matches. SendMarkerClick lets the head or a test tap a
// marker the way the renderer would.
using System;

namespace Xamarin.Forms.Maps
{
    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>
        /// A tap on this pin's marker, as the renderer would report it. Returns whether a handler
        /// asked to hide the info window.
        /// </summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj is null || obj.GetType() != GetType())
            {
                return false;
            }
            var other = (Pin)obj;
            return string.Equals(Label, other.Label)
                && Position == other.Position
                && Type == other.Type
                && string.Equals(Address, other.Address);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Label?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ Position.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Type;
                hashCode = (hashCode * 397) ^ (Address?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
