/*
 * Extends the Xamarin.Forms map with a bindable observable collection of CustomPin objects.
 * Additions to and removals from that collection are mirrored into the base Pins collection by a
 * CollectionChanged handler, which is attached whenever the property is assigned. Helper methods
 * add, remove and clear pins on both collections together, and switch between street and hybrid
 * map types. Other methods move the visible region to the user's location, to a fixed default
 * point, or to an area fitted around the current pins or the first circle element. Region moves
 * run on the main thread, and exceptions are logged rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class CustomMap : Map
    {
        /// <summary>
        /// Each CustomMap that never assigns CustomPins gets its own default collection, and the
        /// change callback does not run for it, so changes to it are not mirrored into Pins.
        /// </summary>
        public static readonly BindableProperty CustomPinsProperty =
      BindableProperty.Create(nameof(CustomPins), typeof(ObservableCollection<CustomPin>), typeof(CustomMap),
          null, propertyChanged: (bindable, oldValue, newValue) => CustomPinsChanged(bindable, (ObservableCollection<CustomPin>)oldValue, (ObservableCollection<CustomPin>)newValue),
          defaultValueCreator: bindable => new ObservableCollection<CustomPin>());

        public CustomMap()
        {
            
        }
        public ObservableCollection<CustomPin> CustomPins
        {
            get { return (ObservableCollection<CustomPin>)GetValue(CustomPinsProperty); }
            set
            {
                // Assigning the same collection instance returns early. Otherwise SetValue runs
                // the change callback, which moves the CollectionChanged subscription to the new
                // collection.
                if (object.Equals(CustomPins, value))
                {
                    return;
                }
                SetValue(CustomPinsProperty, value);
                OnPropertyChanged(nameof(CustomPins));
            }
        }

        static void CustomPinsChanged(BindableObject bindable, ObservableCollection<CustomPin> oldValue, ObservableCollection<CustomPin> newValue)
        {
            // The replaced collection is unsubscribed, so only the current one forwards its
            // changes to this map.
            var map = (CustomMap)bindable;
            if (oldValue != null)
                oldValue.CollectionChanged -= map.CustomPins_CollectionChanged;
            // Subscribe to CollectionChanged on new collection
            map.CustomPins.CollectionChanged += map.CustomPins_CollectionChanged;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The lookup runs on the main thread. A
        /// null location leaves the region and IsShowingUser unchanged, and a found one centers the
        /// map with a 10 km radius.
        /// </summary>
        public async void SetUserlocation()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    var location = await ControlHelper.GetUserlocation();
                    if (location != null)
                    {
                        this.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromMeters(10000)));
                        IsShowingUser = true;
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.LogException("HomePage.SetUserlocation", ex);
                }
            });
        }

        public void SetDefaultLocation()
        {
            Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    // Centers on a fixed coordinate with a 100 km radius, ten times the radius
                    // used for the user's location.
                    MoveToRegion(MapSpan.FromCenterAndRadius(new Position(52.144, 5.506), Distance.FromMeters(100000)));
                }
                catch (Exception ex)
                {
                    App.Logger.LogException("HomePage.SetUserlocation", ex);
                }
            });
        }

        /// <summary>
        /// Street switches to Hybrid, and any other type, including Satellite, switches to Street.
        /// The new type is saved to local storage and user activity is recorded. The glyph string
        /// chosen by SetMapType replaces the initial value and is returned.
        /// </summary>
        public string ToggleMapType()
        {
            var buttonText = "\uF279";
            if (MapType == MapType.Street)
            {
                buttonText = SetMapType(MapType.Hybrid);
            }
            else
            {
                buttonText = SetMapType(MapType.Street);
            }
            Helpers.LocalStorageHelper.MapType = MapType;
            App.Instance.UpdateUserActivity();
            return buttonText;
        }
        public void ToggleLocation()
        {
            SetUserlocation();
        }

        /// <summary>
        /// Only Hybrid is treated specially; every other argument sets Street.
        /// </summary>
        private string SetMapType(MapType mapType)
        {
            if (mapType == MapType.Hybrid)
            {
                MapType = MapType.Hybrid;
                return "\uF279";
            }
            else
            {
                MapType = MapType.Street;
                return "\uF7A2";
            }
        }

        private void CustomPins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Address is overwritten with Image before the pin reaches Pins. Replace, Move and
                // Reset actions are ignored, so calling Clear on CustomPins alone does not empty
                // Pins.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (CustomPin pin in e.NewItems)
                    {
                        pin.Address = pin.Image;
                        Pins.Add(pin);
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (CustomPin pin in e.OldItems)
                    {
                        // A pin already missing from Pins is logged as a warning instead of
                        // throwing, and the loop goes on with the remaining pins.
                        if (Pins.Contains(pin))
                            Pins.Remove(pin);
                        else
                            App.Logger.Log(Enums.LogType.Warning, $"{nameof(CustomMap)}.{nameof(CustomPins_CollectionChanged)}", "Pin not found: threading issue caught.");
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.LogException($"{nameof(CustomMap)}.{nameof(CustomPins_CollectionChanged)}", ex);
            }
        }

        /// <summary>
        /// Adds to Pins directly only when the handler has not already done so, that is when
        /// CustomPins was never assigned.
        /// </summary>
        public void AddPin(CustomPin pin)
        {
            CustomPins.Add(pin);
            if (!Pins.Contains(pin))
                Pins.Add(pin);
        }

        public void RemovePin(CustomPin pin)
        {
            // When the handler is subscribed it has already removed the pin from Pins, so this
            // second Remove finds nothing. It matters only when CustomPins was never assigned.
            CustomPins.Remove(pin);
            Pins.Remove(pin);
        }

        public void ClearPins()
        {
            // Both collections are cleared explicitly because the Reset raised by clearing
            // CustomPins is not handled.
            Pins.Clear();
            CustomPins.Clear();
        }
        public void UpdateMapLocation()
        {
            try
            {
                var positions = new System.Collections.Generic.List<Position>();

                // Pins at (0,0) are left out of the fit: pins at (0,0) and (52,5) give the single
                // position (52,5). If every pin is at (0,0), the list is empty and the map does
                // not move. The first map element is used only when there are no pins at all, and
                // only if it is a Circle.
                if (CustomPins?.Any() == true)
                {
                    Position invalidPosition = new Position(0, 0);
                    positions = new System.Collections.Generic.List<Position>(CustomPins.Where(x => x.Position != invalidPosition).Select(x => x.Position));
                }
                else if (MapElements?.Any() == true)
                {
                    var circle = MapElements.First() as Circle;
                    if (circle != null)
                    {
                        positions = new System.Collections.Generic.List<Position> { circle.Center };
                    }
                }

                if (positions.Any())
                {
                    UpdateMapLocation(positions);
                }
            }
            catch (Exception ex)
            {
                App.Logger.LogException($"{nameof(CustomMap)}.{nameof(UpdateMapLocation)}", ex);
            }
        }

        /// <summary>
        /// The center and the spread are computed on the calling thread. The value from MaxDistance
        /// is used as a radius in kilometers, and the move is queued on the main thread without
        /// waiting.
        /// </summary>
        public void UpdateMapLocation(System.Collections.Generic.IEnumerable<Position> positions)
        {
            try
            {
                if (positions == null || !positions.Any()) return;

                var center = Helpers.GeoHelper.GetCenter(positions);
                var distance = Helpers.GeoHelper.MaxDistance(positions);

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromKilometers(distance)));
                    }
                    catch (Exception ex)
                    {
                        App.Logger.LogException($"{nameof(CustomMap)}.{nameof(MoveToRegion)}", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                App.Logger.LogException($"{nameof(CustomMap)}.{nameof(UpdateMapLocation)}", ex);
            }
        }
    }
}
