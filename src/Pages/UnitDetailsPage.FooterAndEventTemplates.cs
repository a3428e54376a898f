/*
 * Builds the page's list templates: a footer holding a running activity indicator that shows only
 * while IsLoadingMore is true, and an event row with the event name and a switch. Each factory
 * lambda runs once per created view. Row bindings resolve against the row's item, except the
 * toggle command, which is taken from the page.
 */
using System.Collections.Generic;
using Galdelin.Valroren.Pro.Core.Behaviors;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages {
	public partial class UnitDetailsPage : BasePage<UnitDetailsViewModel> {
		private DataTemplate CreateLoadingMoreTemplate() {
			return new DataTemplate(() => {
				var layout = new StackLayout();
				layout.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMore");

				var indicator = new ActivityIndicator {
					Style = FindStyle("ActivityIndicatorStyle"),
					Margin = new Thickness(20),
					IsRunning = true,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				layout.Children.Add(indicator);

				return layout;
			});
		}

		private DataTemplate CreateEventTemplate() {
			return new DataTemplate(() => {
				var grid = new Grid {
					StyleClass = new List<string> { "DataGrid" },
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

				var nameLabel = new Label {
					Style = FindStyle("TitleLabel"),
					Margin = new Thickness(20),
					LineBreakMode = LineBreakMode.WordWrap,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, "Event.Name");
				grid.Children.Add(nameLabel);

				var switchLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetColumn(switchLayout, 1);

				var toggle = new Switch();
				// OneWay keeps a tap from writing IsSelected directly; the change reaches the view
				// model only through the Toggled command below.
				toggle.SetBinding(Switch.IsToggledProperty, "IsSelected", BindingMode.OneWay);
				toggle.Margin = new Thickness(20, 0, 20, 0);
				toggle.HorizontalOptions = LayoutOptions.Center;
				toggle.VerticalOptions = LayoutOptions.Center;
				toggle.Style = FindStyle("SwitchStyle");

				var toggleBehavior = new EventToCommandBehavior();
				toggleBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Toggled");
				// The source is the page itself because the row's binding context is the item, so
				// only the page's BindingContext exposes ToggleEventCommand.
				toggleBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.ToggleEventCommand", source: this));
				// The "." path passes the whole row item as the command parameter.
				toggleBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
				toggle.Behaviors.Add(toggleBehavior);

				switchLayout.Children.Add(toggle);
				grid.Children.Add(switchLayout);

				return grid;
			});
		}
	}
}
