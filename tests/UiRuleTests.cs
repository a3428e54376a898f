/*
 * Unit-level checks of screen logic that run against the shared Demo app of the rule-tests
 * collection. Each test builds its view models and controls directly instead of navigating to
 * them. Tests that change static App state save it first and restore it in a finally block, so
 * later tests in the collection are not affected. That state includes App.Messages, the active
 * page, the language and the self-test flags. Work on controls runs inside Ui.Get or Ui.Run so
 * that it happens on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Converters;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Rules the screens rest on: the search a user types, the away-mode pickers, the language
    /// switch, the dashboard's bar, the converters and colours the XAML uses, and the alerts the
    /// in-app self-tests answer.
    /// </summary>
    [Collection(RuleTestsApp.Name)]
    public class UiRuleTests
    {
        [Fact]
        public void MapZoom_OfUnitsAtOnePlace_IsNoDistanceApart()
        {
            var position = new Xamarin.Forms.Maps.Position(52.6, 5.0);

            // Two identical positions must give exactly 0 for both the spread and the distance,
            // which is the case of all units parked at one spot.
            Assert.Equal(0, GeoHelper.MaxDistance(new[] { position, position }));
            Assert.Equal(0, GeoHelper.DistanceTo(position, position, UnitOfLength.Kilometers));
        }

        [Theory]
        [InlineData("code 9", "Code97,Code98")]
        [InlineData("AUDI 1", "1001")]
        [InlineData("group 1", "Code0,1001,Code3")]
        public async Task UnitSearch_IgnoresWhitespaceAndCaseInNameCodeAndGroup(string typed, string expectedCodes)
        {
            // The units are loaded before the view model is created, so its grouped list has data
            // to filter.
            await App.LoadUnitsAtOnce();
            var objects = new UnitListViewModel();

            Ui.Run(() => objects.SearchText = typed);

            // Whitespace and case are ignored when matching. "code 9" matches Code97 and Code98 by
            // code, "AUDI 1" matches the unit whose code is 1001 by name, and "group 1" matches
            // three units by their group.
            Assert.Equal(expectedCodes, string.Join(",", objects.GroupedUnits.Select(u => u.UnitCode)));
        }

        [Fact]
        public async Task GeofenceUnits_UncheckingAUnitOfANewGeofence_LeavesItWithoutUnits()
        {
            await App.LoadUnitsAtOnce();
            // The geofence is new, so it has no event notifications yet; only IsActive is set.
            var details = new GeofenceDetailsViewModel { SelectedGeofence = new Geofence { IsActive = true } };
            // Checked, as the map's filter leaves a unit it shows.
            var unit = App.Units.First();
            unit.IsSelected = true;

            // Toggling a unit that is already checked unchecks it, and the geofence's notification
            // list must stay empty rather than gain an entry.
            Ui.Execute(details.ToggleSelectUnitCommand, unit);

            Assert.False(unit.IsSelected);
            Assert.Empty(details.SelectedGeofence.EventNotifications);
        }

        [Fact]
        public void MessageSearch_PassesOverAMessageWithoutBody()
        {
            // App.Messages is static and shared, so it is swapped for two known messages here and
            // put back in finally.
            var stored = App.Messages;
            App.Messages = new List<Message>
            {
                new Message { Id = 1, Title = "Alarm Code97" },
                new Message { Id = 2, Title = "Info", Body = "Ride registered" },
            };
            try
            {
                var messages = new MessageListViewModel();
                // The view model loads asynchronously, and Messages stays null until that load is
                // done.
                AppSession.WaitUntil(() => messages.Messages != null);

                Ui.Run(() => messages.SearchText = "code 97");

                // "code 97" matches "Alarm Code97" once spaces and case are ignored, and that
                // message's null Body must not make the search throw.
                Assert.Equal(1, messages.FilteredMessages.Single().Id);
            }
            finally
            {
                App.Messages = stored;
            }
        }

        [Fact]
        public void MessageSearch_TypedBeforeTheFirstLoadIsAppliedOnceItLoads()
        {
            var stored = App.Messages;
            App.Messages = new List<Message>
            {
                new Message { Id = 1, Title = "Alarm Code97", Body = "" },
                new Message { Id = 2, Title = "Info", Body = "Ride registered" },
            };
            try
            {
                var messages = new MessageListViewModel();

                // The search is typed before the list has loaded. The filter must be applied when
                // the messages arrive, without the user typing again.
                Ui.Run(() => messages.SearchText = "code 97");

                AppSession.WaitUntil(() => messages.Messages != null);
                // The read goes through Ui.Get, which retries if the list is still being changed
                // off the main thread.
                Assert.Equal(1, Ui.Get(() => messages.FilteredMessages.Single().Id));
            }
            finally
            {
                App.Messages = stored;
            }
        }

        [Fact]
        public void AwayModePickers_ADateKeepsTheChosenTimeAndATimeKeepsTheChosenDate()
        {
            var home = new HomeViewModel();

            // The time is set before any date. Setting the date then keeps 14:30, and a later time
            // of 9:15 replaces only the clock part and keeps the chosen day.
            home.CloseSurveillanceUntilTime = new TimeSpan(14, 30, 0);
            home.CloseSurveillanceUntilDate = new DateTime(2030, 5, 6);
            Assert.Equal(new DateTime(2030, 5, 6, 14, 30, 0), home.CloseSurveillanceUntilDate);

            home.CloseSurveillanceUntilTime = new TimeSpan(9, 15, 0);
            Assert.Equal(new DateTime(2030, 5, 6, 9, 15, 0), home.CloseSurveillanceUntilDate);
        }

        [Theory]
        [InlineData("en", "Carsharing mode is also activated.")]
        [InlineData("nl", "Carsharing mode")]
        public void LanguageSwitch_ChangesTheTextsTheScreensShow(string language, string awayModeDescription)
        {
            var translations = new List<string>();
            System.ComponentModel.PropertyChangedEventHandler record = (s, e) => translations.Add(e.PropertyName);
            Translator.Instance.PropertyChanged += record;
            try
            {
                Ui.Execute(new SettingsViewModel().UpdateLanguageCommand, language);

                // Exactly one notification with a null property name is expected. Under
                // INotifyPropertyChanged, that tells bindings that every indexer value changed at
                // once.
                Assert.Equal(new string[] { null }, translations);
                Assert.Equal(awayModeDescription, Translator.Instance["AwayModeDescription"]);
                Assert.Equal("2 attempts remaining", string.Format(Translator.Instance["AttemptsRemaining"], 2));
            }
            finally
            {
                Translator.Instance.PropertyChanged -= record;
                // The language is reset to nl whatever the case switched to, so other tests read
                // the same texts.
                Ui.Execute(new SettingsViewModel().UpdateLanguageCommand, "nl");
            }
        }

        [Theory]
        [InlineData(100, "30,20", "60,40", false)]
        [InlineData(100, "150,50", "150,50", true)]
        [InlineData(0, "30,20", "120,80", false)]
        public void StackedBarChart_FillsItsWidthWithTheLargerOfTotalAndMaximumAndMarksTheExcess(double maxValue, string values, string expectedWidths, bool exceeded)
        {
            // The expected bar widths follow value × 200 ÷ max(total, MaxValue). With max 100 and
            // values 30 and 20, the total of 50 is smaller, so the bars are 60 and 40. Values 150
            // and 50 total 200, giving bars of 150 and 50 and a visible 100-wide marker. With max
            // 0, the total of 50 is used, giving 120 and 80.
            var (widths, excess) = Ui.Get(() =>
            {
                // 200 wide inside its padding and margin.
                var chart = new StackedBarChart { WidthRequest = 204, MaxValue = maxValue };
                chart.StackItems = values.Split(',').Select(v => new StackItem { Value = double.Parse(v), Color = Color.Red }).ToList();
                var bars = ((StackLayout)chart.Children[0]).Children.Select(b => b.WidthRequest);
                var marker = chart.Children[1];
                return (string.Join(",", bars), marker.IsVisible ? marker.WidthRequest : 0);
            });

            Assert.Equal(expectedWidths, widths);
            Assert.Equal(exceeded ? 100 : 0, excess);
        }

        [Fact]
        public void Converters_GiveWhatTheirBindingsShow()
        {
            // MenuFitWidthConverter is expected to subtract its parameter from the value: 360 − 30
            // = 330.
            var culture = CultureInfo.InvariantCulture;
            // ConverterParameter=30 reaches the converter as the text "30".
            Assert.Equal(330d, new MenuFitWidthConverter().Convert(360d, typeof(double), "30", culture));
            // The result is the clock time in the value's own offset, 14:05 at +2, without any
            // conversion to local time or UTC.
            Assert.Equal("14:05", new DateToTimeConverter().Convert(new DateTimeOffset(2025, 9, 1, 14, 5, 0, TimeSpan.FromHours(2)), typeof(string), null, culture));
            Assert.Equal(string.Empty, new DateToTimeConverter().Convert(null, typeof(string), null, culture));
            Assert.Equal(false, new InvertBoolConverter().Convert(true, typeof(bool), null, culture));
            // A null bool turns into an empty string for the time converter and into true for the
            // inverter, which treats null as false.
            Assert.Equal(true, new InvertBoolConverter().Convert(null, typeof(bool), null, culture));
        }

        [Fact]
        public void WithOpacity_PutsThePercentageAsAlphaBeforeTheColour()
        {
            // 40 percent of 255 is 102, which is 0x66 in hex; it is placed in front as the alpha
            // byte of an #AARRGGBB colour.
            Assert.Equal("#66D62828", Styles.WithOpacity("#D62828", 40));
        }

        [Fact]
        public async Task DisplayAlert_BeforeAnyPageIsActive_ShowsNothingAndDoesNotThrow()
        {
            int alertsShown = Xamarin.Forms.Platform.Headless.Platform.Alerts.Count;
            var active = App.Instance.ActivePage;
            // With no active page there is nowhere to show an alert. The two-button call must
            // return false and the one-button call true, and nothing may be added to
            // Platform.Alerts.
            App.Instance.ActivePage = null;
            try
            {
                Assert.False(await App.DisplayAlert("test", "Early", "message", "No", "Yes"));
                Assert.True(await App.DisplayAlert("test", "Early", "message", "Ok"));
                Assert.Equal(alertsShown, Xamarin.Forms.Platform.Headless.Platform.Alerts.Count);
            }
            finally
            {
                App.Instance.ActivePage = active;
            }
        }

        [Fact]
        public void TabsControl_HighlightsTheTabOfAnIndexSetThroughItsBinding()
        {
            var highlighted = Ui.Get(() =>
            {
                var tabs = new TabsControl { Tabs = new List<string> { "Prod", "Test", "Demo" } };
                // A binding sets the value through the property, not through the CLR setter.
                tabs.SetValue(TabsControl.SelectedTabIndexProperty, 2);
                // A tab counts as highlighted when its text colour is white, and only Demo at
                // index 2 may be highlighted.
                return tabs.TabLayout.Children.Cast<TabsControl.TabItem>().Where(t => t.TextColor == TabsControl.Colors.White).Select(t => t.Text).ToList();
            });

            Assert.Equal(new[] { "Demo" }, highlighted);
        }

        [Fact]
        public void CustomMaps_EachShowsThePinsOfItsOwnCurrentCollectionOnly()
        {
            var shown = Ui.Get(() =>
            {
                var first = new CustomMap { CustomPins = new ObservableCollection<CustomPin>() };
                var second = new CustomMap { CustomPins = new ObservableCollection<CustomPin>() };
                // The old collection is kept in a variable before it is replaced. A pin added to
                // the old collection (B) must not reach the map, and the pins of one map must not
                // show on the other map.
                var replaced = first.CustomPins;
                first.CustomPins = new ObservableCollection<CustomPin>();

                first.CustomPins.Add(new CustomPin { Name = "A", Label = "A" });
                replaced.Add(new CustomPin { Name = "B", Label = "B" });
                second.CustomPins.Add(new CustomPin { Name = "C", Label = "C" });
                return (PinNames(first), PinNames(second));
            });

            Assert.Equal(("A", "C"), shown);
        }

        [Fact]
        public void CustomMaps_AddPinShowsThePinOnceOnItsOwnMapOnly()
        {
            var shown = Ui.Get(() =>
            {
                var first = new CustomMap();
                var second = new CustomMap();
                var bound = new CustomMap { CustomPins = new ObservableCollection<CustomPin>() };

                // Neither first nor second is given a collection, so AddPin on first must not
                // reach second's default collection. On the bound map the pin must appear exactly
                // once.
                first.AddPin(new CustomPin { Name = "A", Label = "A" });
                bound.AddPin(new CustomPin { Name = "B", Label = "B" });
                return (PinNames(first), second.CustomPins.Count, PinNames(bound));
            });

            Assert.Equal(("A", 0, "B"), shown);
        }

        /// <summary>
        /// Joins with commas the names of the pins the map itself holds, which may differ from what
        /// CustomPins contains.
        /// </summary>
        static string PinNames(CustomMap map) => string.Join(",", map.Pins.Cast<CustomPin>().Select(p => p.Name));

        [Fact]
        public async Task DisplayAlert_DuringSelfTests_DeclinesOnlyTheNextAlertWhenATestSaysSo()
        {
            int alertsShown = Xamarin.Forms.Platform.Headless.Platform.Alerts.Count;
            // While IsRunningTests is set, alerts are answered without being shown. Setting
            // DisplayAlertReturnValue to false declines only the next alert, and after that the
            // answer goes back to true.
            App.IsRunningTests = true;
            try
            {
                App.DisplayAlertReturnValue = false;

                Assert.False(await App.DisplayAlert("test", "First", "message", "No", "Yes"));
                Assert.True(await App.DisplayAlert("test", "Second", "message", "No", "Yes"));
                // TestAlert is expected to hold the second argument of the most recent alert.
                Assert.Equal("Second", App.TestAlert);
                Assert.Equal(alertsShown, Xamarin.Forms.Platform.Headless.Platform.Alerts.Count);
            }
            finally
            {
                // Both flags are reset in finally, because other tests use the same static App.
                App.IsRunningTests = false;
                App.DisplayAlertReturnValue = true;
            }
        }
    }
}
