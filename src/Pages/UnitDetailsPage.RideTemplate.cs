/*
 * Builds, in code, the data template for one ride row in the page's list. Each row is an 80-high
 * grid with three rows (start, stop and a summary strip), wrapped in a side context menu whose
 * swipe content comes from CreateTripTypeSwipeTemplate. Labels bind by path to each item's binding
 * context, so the item must expose Start, Stop, the address texts, FormattedDate, Duration,
 * DistanceKm and the RideType properties. Styles and converters are found through
 * FindTemplateResource, which checks page resources before application resources. A tap on a row
 * calls TapGestureRecognizer_Tapped with the row's item as command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Localization;
using Xamarin.Essentials;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Services;
using Galdelin.Valroren.Pro.Core.Helpers;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE;
using Plugin.Fingerprint;
using System.Security.Cryptography.X509Certificates;
using Galdelin.Valroren.Pro.Core.Models;
using ContextMenu.Views;
using Microsoft.AppCenter.Analytics;
using ContextMenu;
using System.Security.Cryptography;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    /// <summary>
    /// UnitDetailsPage is the page where customer can view the all of telemetries information.
    /// Contains an instance of UnitDetailsViewModel.
    /// </summary>
    public partial class UnitDetailsPage : BasePage<UnitDetailsViewModel>
    {
        /// <summary>
        /// Builds the template of a ride row, wrapped in a side context menu.
        /// </summary>
        private DataTemplate CreateRideTemplate()
        {
            // The factory runs for every row the list creates, so each row gets its own menu,
            // grid, gesture recognizer and swipe template; only the looked-up resources are
            // shared.
            return new DataTemplate(() =>
            {
                var menuView = new SideContextMenuView
                {
                    StyleId = "SideContextMenuView1"
                };
                // ForceCloseCommand is bound by path on the row's item, so the item has to provide
                // that command for the menu to be closed from code.
                menuView.SetValue(BaseContextMenuView.IsAutoCloseEnabledProperty, true);
                menuView.SetBinding(BaseContextMenuView.ForceCloseCommandProperty, "ForceCloseCommand");

                var rideGrid = new Grid
                {
                    HeightRequest = 80,
                    Margin = new Thickness(1),
                    Padding = new Thickness(15, 5, 15, 0),
                    RowSpacing = 0,
                    Style = FindTemplateResource<Style>("BackgroundGrid")
                };
                // The source is the CollectionView, not the item, so every row's width follows the
                // list's Width through MenuFitWidthConverter with parameter "30" and updates when
                // the list is resized.
                rideGrid.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width",
                    converter: FindTemplateResource<IValueConverter>("MenuFitWidthConverter"),
                    converterParameter: "30",
                    source: CollectionView));

                // Tapped goes to a page handler rather than a command. The "." binding hands the
                // whole item over as CommandParameter, so the handler can read which ride was
                // tapped.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += TapGestureRecognizer_Tapped;
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                rideGrid.GestureRecognizers.Add(tapGesture);

                // Columns are 20 for the icon, 45 for the time and the rest for the address. With
                // three star rows, RowSpacing 0 and 5 of top padding, the 80 height splits into 75
                // / 3 = 25 per row.
                rideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                rideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                rideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rideGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rideGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rideGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Start of the ride
                var startIcon = new IconLabel { Style = FindTemplateResource<Style>("IconLabelSmall") };
                startIcon.SetValue(IconLabel.IconNameProperty, "play");
                Grid.SetRow(startIcon, 0);
                Grid.SetColumn(startIcon, 0);
                rideGrid.Children.Add(startIcon);

                var startTimeLabel = new Label
                {
                    Style = FindTemplateResource<Style>("DescriptionLabel"),
                    FontAttributes = FontAttributes.Bold
                };
                // Only the time part of Start is shown, through DateToTimeConverter. The date
                // appears once, in the summary strip below.
                startTimeLabel.SetBinding(Label.TextProperty, new Binding("Start",
                    converter: FindTemplateResource<IValueConverter>("DateToTimeConverter")));
                Grid.SetRow(startTimeLabel, 0);
                Grid.SetColumn(startTimeLabel, 1);
                rideGrid.Children.Add(startTimeLabel);

                var startAddressLabel = new Label { Style = FindTemplateResource<Style>("DescriptionLabel") };
                startAddressLabel.SetBinding(Label.TextProperty, "StartAddressText");
                Grid.SetRow(startAddressLabel, 0);
                Grid.SetColumn(startAddressLabel, 2);
                rideGrid.Children.Add(startAddressLabel);

                // End of the ride
                var stopIcon = new IconLabel { Style = FindTemplateResource<Style>("IconLabelSmall") };
                stopIcon.SetValue(IconLabel.IconNameProperty, "stop");
                Grid.SetRow(stopIcon, 1);
                Grid.SetColumn(stopIcon, 0);
                rideGrid.Children.Add(stopIcon);

                var stopTimeLabel = new Label
                {
                    Style = FindTemplateResource<Style>("DescriptionLabel"),
                    FontAttributes = FontAttributes.Bold
                };
                stopTimeLabel.SetBinding(Label.TextProperty, new Binding("Stop",
                    converter: FindTemplateResource<IValueConverter>("DateToTimeConverter")));
                Grid.SetRow(stopTimeLabel, 1);
                Grid.SetColumn(stopTimeLabel, 1);
                rideGrid.Children.Add(stopTimeLabel);

                var stopAddressLabel = new Label { Style = FindTemplateResource<Style>("DescriptionLabel") };
                stopAddressLabel.SetBinding(Label.TextProperty, "StopAddressText");
                Grid.SetRow(stopAddressLabel, 1);
                Grid.SetColumn(stopAddressLabel, 2);
                rideGrid.Children.Add(stopAddressLabel);

                // Ride summary: date, duration, distance and ride type
                var infoGrid = new Grid
                {
                    Margin = new Thickness(4, 0, 0, 0)
                };
                // The summary strip takes the third row and spans all three columns, so it ignores
                // the 20/45/star split above it.
                Grid.SetRow(infoGrid, 2);
                Grid.SetColumn(infoGrid, 0);
                Grid.SetColumnSpan(infoGrid, 3);
                // Fixed 14-wide icon slots alternate with label slots of 74, 45 and 55. That makes
                // 4 × 14 + 174 = 230 fixed units before the last Auto column, which holds the ride
                // type text.
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Local helpers keep the four icons and the labels alike. Each one sets its own
                // column, so the caller only adds the result to infoGrid.
                IconLabel CreateInfoIcon(int column)
                {
                    var icon = new IconLabel { Margin = new Thickness(0, 1, 0, 0) };
                    icon.SetValue(IconLabel.IconFontProperty, IconFont.FontAwesome5FreeSolid900);
                    // The Micro named size is resolved per element and platform, so icons and
                    // labels get the same small size without a fixed number.
                    icon.FontSize = Device.GetNamedSize(NamedSize.Micro, icon);
                    Grid.SetColumn(icon, column);
                    return icon;
                }

                Label CreateInfoLabel(string path, int column)
                {
                    var label = new Label { Style = FindTemplateResource<Style>("SubTextLabel") };
                    label.SetBinding(Label.TextProperty, path);
                    label.FontSize = Device.GetNamedSize(NamedSize.Micro, label);
                    Grid.SetColumn(label, column);
                    return label;
                }

                var dateIcon = CreateInfoIcon(0);
                // The first three icons show fixed glyphs in Styles.TextColor. Only the ride type
                // icon below changes per item.
                dateIcon.Text = "\uF073";
                dateIcon.TextColor = Styles.TextColor;
                infoGrid.Children.Add(dateIcon);
                infoGrid.Children.Add(CreateInfoLabel("FormattedDate", 1));

                var durationIcon = CreateInfoIcon(2);
                durationIcon.Text = "\uF017";
                durationIcon.TextColor = Styles.TextColor;
                infoGrid.Children.Add(durationIcon);
                infoGrid.Children.Add(CreateInfoLabel("Duration", 3));

                var distanceIcon = CreateInfoIcon(4);
                distanceIcon.Text = "\uF018";
                distanceIcon.TextColor = Styles.TextColor;
                infoGrid.Children.Add(distanceIcon);
                infoGrid.Children.Add(CreateInfoLabel("DistanceKm", 5));

                var rideTypeIcon = CreateInfoIcon(6);
                // Both the glyph and its color come from the item, so one template can show a
                // different icon for each ride type.
                rideTypeIcon.SetBinding(Label.TextProperty, "RideTypeIcon");
                rideTypeIcon.SetBinding(Label.TextColorProperty, "RideTypeColor");
                infoGrid.Children.Add(rideTypeIcon);

                var rideTypeLabel = CreateInfoLabel("RideTypeText", 7);
                // Long ride type text is cut with an ellipsis rather than wrapped, which keeps the
                // strip on one line inside the 25-high row.
                rideTypeLabel.LineBreakMode = LineBreakMode.TailTruncation;
                infoGrid.Children.Add(rideTypeLabel);

                rideGrid.Children.Add(infoGrid);

                // The separator shares the third row with the summary strip. VerticalOptions End
                // and the 10 top margin pin it to the bottom edge of the row.
                var separator = new BoxView
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Style = FindTemplateResource<Style>("MenuSeparator"),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(separator, 0);
                Grid.SetRow(separator, 2);
                Grid.SetColumnSpan(separator, 3);
                rideGrid.Children.Add(separator);

                // ViewProperty holds the visible row. ContextTemplate builds the swipe actions,
                // and a new one is created for every row.
                menuView.SetValue(BaseContextMenuView.ViewProperty, rideGrid);
                menuView.SetValue(BaseContextMenuView.ContextTemplateProperty, CreateTripTypeSwipeTemplate());
                return menuView;
            });
        }

        /// <summary>
        /// Looks up a resource on the page first, then in the application resources.
        /// </summary>
        private T FindTemplateResource<T>(string key)
        {
            // Page resources are checked first, so a page-level key overrides an application-level
            // key with the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            // For the Style and IValueConverter lookups used here, default is null, so a missing
            // key leaves an element unstyled or a binding unconverted rather than failing.
            return default;
        }
    }
}
