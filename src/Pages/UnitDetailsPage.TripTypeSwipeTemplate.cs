/*
 * Builds the swipe-action template for trip rows: a horizontal row of three buttons, one each for
 * business, commuting and private trips. Each button shows only while its bound flag on the row
 * item is true, runs a command taken from the page's view model with the row item as parameter,
 * and carries a translated caption styled from resources.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class UnitDetailsPage : BasePage<UnitDetailsViewModel>
    {
        public DataTemplate CreateTripTypeSwipeTemplate()
        {
            // The factory runs each time the template is instantiated, so every row gets its own
            // controls.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                layout.Children.Add(CreateTripTypeItem("IsNotBusiness", "BindingContext.SetBusinessTripCommand", "\uF508", Styles.TripBusinessColor, "BusinessTrip"));
                layout.Children.Add(CreateTripTypeItem("IsNotCommute", "BindingContext.SetCommutingTripCommand", "\uF007", Styles.TripCommutingColor, "CommutingTrip"));
                layout.Children.Add(CreateTripTypeItem("IsNotPrivate", "BindingContext.SetPrivateTripCommand", "\uF007", Styles.TripPrivateColor, "PrivateTrip"));

                return layout;
            });
        }

        private Grid CreateTripTypeItem(string visibilityPath, string commandPath, string icon, Color color, string textKey)
        {
            var grid = new Grid { ColumnSpacing = 0 };
            // The path resolves against the row item the grid inherits, so an item whose flag is
            // false hides this button.
            grid.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            var button = new IconButtonSquare
            {
                WidthRequest = 80,
                IconFont = IconFont.FontAwesome5FreeSolid900,
                Text = icon,
                BackgroundColor = color,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Using the page as source makes the path reach the page's BindingContext, not the row
            // item, which lacks these commands.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: this));
            // The "." path passes the whole row item to the command.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(button);

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(5)
            };
            // The cast makes ProvideValue yield a binding, which SetBinding needs; no service
            // provider is supplied.
            label.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = textKey }).ProvideValue(null));
            label.Style = FindStyle("SwipeLabel");
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// Looks in page resources first, then application resources; returns null when the key is
        /// missing or the value is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
