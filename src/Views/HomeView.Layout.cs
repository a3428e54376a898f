/*
 * Builds the home page's layout in code: a two-row grid with a map spanning both rows, overlaid by
 * a search bar, map buttons, a selected-unit panel with an away-mode editor, a unit filter list
 * and a progress bar. The overlays' visibility is bound to HomeViewModel flags.
 */
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    public partial class HomeView : BaseView<ViewModels.HomeViewModel>
    {
        private Grid MainGrid;
        private CustomMap Map1;
        private AppModeIndicator AppModeIndicator;
        private Frame SearchFrame;
        private IconButtonInverted MapTypeButton;
        private ActivityIndicator ActivityIndicator1;
        private GroupedUnitsListView GroupedUnitsListView1;

        private void InitializeComponent()
        {
            var solidFont = Helpers.IconFont.FontAwesome5FreeSolid900;

            var progressBarMargin = new OnPlatform<Thickness>
            {
                Android = new Thickness(0, 0, 0, -9),
                iOS = new Thickness(0, 0, 0, -2)
            };
            Resources = new ResourceDictionary { { "HomeProgressBarMargin", progressBarMargin } };

            SetBinding(BaseView.TitleProperty, Translate("Map"));
            IconFont = solidFont;
            IconText = "\uF279";
            BindingContext = new ViewModels.HomeViewModel();

            var invertBool = StaticResource<IValueConverter>("InvertBoolConverter");

            MainGrid = new Grid { RowSpacing = 0 };
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Map
            Map1 = new CustomMap();
            Map1.SetBinding(CustomMap.CustomPinsProperty, "CustomPins");
            Grid.SetRowSpan(Map1, 2);
            Map1.MapClicked += Map1_MapClicked;
            Map1.PropertyChanged += Map1_PropertyChanged;
            MainGrid.Children.Add(Map1);

            AppModeIndicator = new AppModeIndicator { Margin = new Thickness(20) };
            MainGrid.Children.Add(AppModeIndicator);

            // Search bar
            var searchLayout = new StackLayout();
            Grid.SetRow(searchLayout, 0);
            searchLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("OfflineMode", converter: invertBool));

            SearchFrame = new Frame
            {
                Opacity = 0.9,
                Style = StaticResource<Style>("SearchFrame")
            };

            var searchGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0)
            };
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var searchEntry = new XEntry { Style = StaticResource<Style>("SearchEntry") };
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchEntry.SetBinding(Entry.PlaceholderProperty, Translate("Search"));
            searchGrid.Children.Add(searchEntry);

            var filterButton = new IconButton
            {
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(filterButton, 1);
            filterButton.SetValue(RoundButton.IconNameProperty, "filter");
            filterButton.SetBinding(Button.CommandProperty, "ToggleFilterUnitsCommand");
            filterButton.SetValue(RoundButton.SizeProperty, 34d);
            searchGrid.Children.Add(filterButton);

            SearchFrame.Content = searchGrid;
            searchLayout.Children.Add(SearchFrame);
            MainGrid.Children.Add(searchLayout);

            // Map buttons
            var mapButtonsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0),
                Opacity = 0.7
            };
            Grid.SetRow(mapButtonsLayout, 1);
            mapButtonsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteringUnits", converter: invertBool));

            var onlineButtonsLayout = new StackLayout();
            onlineButtonsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("OfflineMode", converter: invertBool));

            MapTypeButton = new IconButtonInverted
            {
                IconFont = solidFont,
                HorizontalOptions = LayoutOptions.Center
            };
            MapTypeButton.SetValue(Button.TextProperty, "\uF7A2");
            MapTypeButton.Clicked += ToggleMapTypeButton_Clicked;
            onlineButtonsLayout.Children.Add(MapTypeButton);

            var myLocationButton = new IconButtonInverted
            {
                IconFont = solidFont,
                HorizontalOptions = LayoutOptions.Center
            };
            myLocationButton.SetValue(Button.TextProperty, "\uF05B");
            myLocationButton.Clicked += GotoMyLocation_Clicked;
            onlineButtonsLayout.Children.Add(myLocationButton);

            ActivityIndicator1 = new ActivityIndicator
            {
                Style = StaticResource<Style>("ActivityIndicatorStyle"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10)
            };
            ActivityIndicator1.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            onlineButtonsLayout.Children.Add(ActivityIndicator1);

            mapButtonsLayout.Children.Add(onlineButtonsLayout);
            MainGrid.Children.Add(mapButtonsLayout);

            // Selected unit
            var unitLayout = new StackLayout { VerticalOptions = LayoutOptions.End };
            Grid.SetRow(unitLayout, 1);
            unitLayout.SetBinding(VisualElement.IsVisibleProperty, "IsUnitSelected");

            var onlineUnitLayout = new StackLayout();
            onlineUnitLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("OfflineMode", converter: invertBool));

            // Away mode editor
            var surveillanceFrame = new Frame
            {
                Style = StaticResource<Style>("OverlayFrame"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0)
            };
            surveillanceFrame.SetBinding(VisualElement.IsVisibleProperty, "IsEditingSurveillance");

            var surveillanceGrid = new Grid { Padding = new Thickness(10) };
            var surveillanceLayout = new StackLayout();

            var awayModeLabel = new Label
            {
                Text = "Away mode",
                Style = StaticResource<Style>("TitleLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            surveillanceLayout.Children.Add(awayModeLabel);

            var enableLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var enableLabel = new Label
            {
                Style = StaticResource<Style>("SubTextLabel"),
                VerticalOptions = LayoutOptions.Center
            };
            enableLabel.SetBinding(Label.TextProperty, Translate("Enable"));
            enableLayout.Children.Add(enableLabel);

            var enableSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = StaticResource<Style>("SwitchStyle")
            };
            enableSwitch.SetBinding(Switch.IsToggledProperty, "IsCloseSurveillanceEnabled", BindingMode.TwoWay);
            enableSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: invertBool));
            enableLayout.Children.Add(enableSwitch);

            surveillanceLayout.Children.Add(enableLayout);

            var firstSeparator = new BoxView
            {
                Style = StaticResource<Style>("MenuSeparator"),
                Margin = new Thickness(0, 5)
            };
            firstSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsCloseSurveillanceEnabled");
            surveillanceLayout.Children.Add(firstSeparator);

            var endDateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var endDateLabel = new Label
            {
                Style = StaticResource<Style>("SubTextLabel"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            endDateLabel.SetBinding(Label.TextProperty, Translate("EndDate"));
            endDateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCloseSurveillanceEnabled");
            endDateLayout.Children.Add(endDateLabel);

            var endDateSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = StaticResource<Style>("SwitchStyle")
            };
            endDateSwitch.SetBinding(Switch.IsToggledProperty, "HasEnhancedSurveillanceEndDate", BindingMode.TwoWay);
            endDateSwitch.SetBinding(VisualElement.IsVisibleProperty, "IsCloseSurveillanceEnabled");
            endDateSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: invertBool));
            endDateLayout.Children.Add(endDateSwitch);

            surveillanceLayout.Children.Add(endDateLayout);

            var endDatePicker = new DatePicker
            {
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };
            endDatePicker.SetBinding(DatePicker.DateProperty, "CloseSurveillanceUntilDate", BindingMode.TwoWay);
            endDatePicker.SetBinding(VisualElement.IsVisibleProperty, "HasEnhancedSurveillanceEndDate");
            endDatePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: invertBool));
            surveillanceLayout.Children.Add(endDatePicker);

            var endTimePicker = new TimePicker
            {
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };
            endTimePicker.SetBinding(TimePicker.TimeProperty, "CloseSurveillanceUntilTime", BindingMode.TwoWay);
            endTimePicker.SetBinding(VisualElement.IsVisibleProperty, "HasEnhancedSurveillanceEndDate");
            endTimePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: invertBool));
            surveillanceLayout.Children.Add(endTimePicker);

            var secondSeparator = new BoxView
            {
                Style = StaticResource<Style>("MenuSeparator"),
                Margin = new Thickness(0, 5)
            };
            secondSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsCloseSurveillanceEnabled");
            surveillanceLayout.Children.Add(secondSeparator);

            var awayModeDescriptionLabel = new Label
            {
                Style = StaticResource<Style>("SubTextLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            awayModeDescriptionLabel.SetBinding(Label.TextProperty, Translate("AwayModeDescription"));
            awayModeDescriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, awayModeDescriptionLabel);
            awayModeDescriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCloseSurveillanceEnabled");
            surveillanceLayout.Children.Add(awayModeDescriptionLabel);

            var saveButton = new Button
            {
                Style = StaticResource<Style>("SolidButton"),
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.Center
            };
            saveButton.SetBinding(VisualElement.IsEnabledProperty, "CanSaveCloseSurveillance");
            saveButton.SetBinding(Button.CommandProperty, "SaveEnhancedSurveillanceCommand");
            saveButton.SetBinding(Button.TextProperty, Translate("Save"));
            surveillanceLayout.Children.Add(saveButton);

            surveillanceGrid.Children.Add(surveillanceLayout);

            var closeSurveillanceButton = new CloseButton
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, -15, -15, 0)
            };
            closeSurveillanceButton.SetBinding(Button.CommandProperty, "ToggleEditSurveillanceCommand");
            surveillanceGrid.Children.Add(closeSurveillanceButton);

            surveillanceFrame.Content = surveillanceGrid;
            onlineUnitLayout.Children.Add(surveillanceFrame);

            // Unit details
            var unitFrame = new Frame
            {
                Style = StaticResource<Style>("OverlayFrame"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 10)
            };
            unitFrame.SetBinding(VisualElement.IsVisibleProperty, "IsUnitSelected");

            var unitGrid = new Grid
            {
                Padding = new Thickness(15),
                HorizontalOptions = LayoutOptions.Center
            };

            var unitDetailsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var selectedUnitLayout = new StackLayout();
            selectedUnitLayout.SetBinding(BindingContextProperty, "SelectedUnit");

            var unitNameLabel = new Label
            {
                Style = StaticResource<Style>("TitleLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            unitNameLabel.SetBinding(Label.TextProperty, "UnitName");
            selectedUnitLayout.Children.Add(unitNameLabel);

            var addressLabel = new Label
            {
                Style = StaticResource<Style>("DescriptionLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            addressLabel.SetBinding(Label.TextProperty, "Address");
            selectedUnitLayout.Children.Add(addressLabel);

            var unitCodeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var unitCodeLabel = new Label
            {
                Style = StaticResource<Style>("DescriptionLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            unitCodeLabel.SetBinding(Label.TextProperty, "UnitCode");
            unitCodeLayout.Children.Add(unitCodeLabel);

            var stateIcon = new IconLabel
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            stateIcon.SetValue(Label.TextProperty, "\uF084");
            stateIcon.SetBinding(Label.TextColorProperty, "StateColor");
            stateIcon.SetValue(IconLabel.IconFontProperty, solidFont);
            stateIcon.FontSize = Device.GetNamedSize(NamedSize.Micro, stateIcon);
            stateIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTag", converter: invertBool));
            unitCodeLayout.Children.Add(stateIcon);

            selectedUnitLayout.Children.Add(unitCodeLayout);
            unitDetailsLayout.Children.Add(selectedUnitLayout);

            var unitButtonsLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var routesButton = new IconButton();
            routesButton.SetValue(RoundButton.IconNameProperty, "info");
            routesButton.SetBinding(Button.CommandProperty, "RoutesCommand");
            unitButtonsLayout.Children.Add(routesButton);

            var surveillanceButton = new IconButton { IconFont = solidFont };
            surveillanceButton.SetValue(Button.TextProperty, "\uF3ED");
            surveillanceButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedUnit.IsTag", converter: invertBool));
            surveillanceButton.SetBinding(Button.CommandProperty, "ToggleEditSurveillanceCommand");
            surveillanceButton.SetBinding(Button.BorderColorProperty, "CloseSurveillanceColor");
            surveillanceButton.SetBinding(VisualElement.BackgroundColorProperty, "CloseSurveillanceColor");
            unitButtonsLayout.Children.Add(surveillanceButton);

            unitDetailsLayout.Children.Add(unitButtonsLayout);
            unitGrid.Children.Add(unitDetailsLayout);
            unitFrame.Content = unitGrid;
            onlineUnitLayout.Children.Add(unitFrame);

            unitLayout.Children.Add(onlineUnitLayout);
            MainGrid.Children.Add(unitLayout);

            // Unit filter
            var filterFrame = new Frame
            {
                Style = StaticResource<Style>("OverlayFrame"),
                Margin = new Thickness(10, 0, 10, 10),
                Opacity = 0.9
            };
            Grid.SetRow(filterFrame, 1);
            filterFrame.SetBinding(VisualElement.IsVisibleProperty, "IsFilteringUnitsAndNotOffline");

            var filterGrid = new Grid { Padding = new Thickness(0, 15) };

            GroupedUnitsListView1 = new GroupedUnitsListView
            {
                Margin = new Thickness(2, 20, 2, 0),
                IsPullToRefreshEnabled = true
            };
            GroupedUnitsListView1.SetBinding(ListView.SelectedItemProperty, "SelectedFilterUnit");
            GroupedUnitsListView1.SetBinding(ListView.RefreshCommandProperty, "PullToRefreshCommand");
            GroupedUnitsListView1.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            filterGrid.Children.Add(GroupedUnitsListView1);

            var filterTitleLabel = new Label
            {
                Style = StaticResource<Style>("TitleLabel"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                FontAttributes = FontAttributes.Bold
            };
            filterTitleLabel.SetBinding(Label.TextProperty, Translate("FilterObjects"));
            filterGrid.Children.Add(filterTitleLabel);

            var noObjectsLabel = new Label
            {
                Style = StaticResource<Style>("TitleLabel"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            noObjectsLabel.SetBinding(Label.TextProperty, Translate("NoObjectsFound"));
            noObjectsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoGroupedUnits");
            filterGrid.Children.Add(noObjectsLabel);

            var filterActivityIndicator = new ActivityIndicator
            {
                Style = StaticResource<Style>("ActivityIndicatorStyle"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            filterActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            filterGrid.Children.Add(filterActivityIndicator);

            var closeFilterButton = new CloseButton();
            closeFilterButton.SetBinding(Button.CommandProperty, "ToggleFilterUnitsCommand");
            filterGrid.Children.Add(closeFilterButton);

            filterFrame.Content = filterGrid;
            MainGrid.Children.Add(filterFrame);

            // Progress
            var progressBar = new CustomProgressBar
            {
                Margin = progressBarMargin,
                ProgressColor = Styles.ButtonColor,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(progressBar, 1);
            progressBar.SetBinding(CustomProgressBar.AnimatedProgressProperty, "Progress");
            progressBar.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            MainGrid.Children.Add(progressBar);

            Content = MainGrid;
        }

        private static BindingBase Translate(string key)
        {
            // The explicit interface cast yields a binding rather than a plain string.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private T StaticResource<T>(string key)
        {
            // Page resources are checked first. Other keys fall back to the application's
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }
    }
}
