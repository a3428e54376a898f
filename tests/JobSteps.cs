using System;
using System.Linq;
using System.Reflection;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Steps a user takes in the logged-in app that several job tests share: pick a tab in the bar
    /// on screen, open the tester tools, open a unit from the Objects tab, type a PIN, and wait for
    /// an alert.
    /// </summary>
    public static class JobSteps
    {
        /// <summary>Taps the tab of view T in the bar on screen (the offline bar while offline).</summary>
        public static T OpenTab<T>(App app) where T : BaseView
        {
            var view = Ui.Get(() => app.TabsPage.Children.OfType<T>().Single());
            var bar = Ui.Get(() => app.TabsPage.FindByName<Grid>(App.OfflineMode ? "OfflineTabs" : "Tabs"));
            Ui.Tap(Ui.Get(() => bar.Children.OfType<BottomTabView>().Single(t => t.Index == view.Index)));
            AppSession.WaitUntil(() => app.ActiveView == view);
            return view;
        }

        /// <summary>8 quick taps on the version label of Settings show the tester tools.</summary>
        public static SettingsViewModel OpenTesterTools(App app)
        {
            var settings = OpenTab<SettingsView>(app);
            Ui.Tap(Ui.Get(() => settings.FindByName<Label>("AppVersionLabel")), 8);
            AppSession.WaitUntil(() => settings.ViewModel.IsDebugControlsAvailable);
            return settings.ViewModel;
        }

        /// <summary>Opens the Objects tab and waits for its groups: the units are loaded (and, online, cached).</summary>
        public static void WaitForUnits(App app)
        {
            var list = OpenTab<UnitListView>(app).ViewModel;
            AppSession.WaitUntil(() => list.GroupedUnits?.Any(u => u.IsGroup) == true && App.Units?.Count > 0, 15);
        }

        /// <summary>Objects tab: opens the unit's group, then the unit; returns its details once loaded.</summary>
        public static UnitDetailsViewModel OpenUnit(App app, string unitCode, string group = "Group1")
        {
            var list = OpenTab<UnitListView>(app).ViewModel;
            AppSession.WaitUntil(() => list.GroupedUnits?.Any(u => u.IsGroup && u.UnitName == group) == true);
            if (!Ui.Get(() => list.GroupedUnits.Any(u => u.UnitCode == unitCode)))
            {
                Ui.Run(() => list.SelectedGroupedUnit = list.GroupedUnits.First(u => u.IsGroup && u.UnitName == group));
            }

            Ui.Run(() => list.SelectedGroupedUnit = list.GroupedUnits.First(u => u.UnitCode == unitCode));
            AppSession.WaitUntil(() => app.ActivePage is UnitDetailsPage);
            var details = ((UnitDetailsPage)Ui.Get(() => app.ActivePage)).ViewModel;
            AppSession.WaitUntil(() => details.SelectedUnit?.UnitCode == unitCode && !details.IsBusy, 15);
            return details;
        }

        /// <summary>Taps the digits on the PIN page's keypad.</summary>
        public static void EnterPin(PinPage page, string pin)
        {
            foreach (var digit in pin)
            {
                Ui.Run(() => page.NumberTapped(digit - '0'));
            }
        }

        /// <summary>
        /// The demo server of the running app (Demo mode's DemoClient), whose answers a test sets
        /// through its own test hooks (SetImmobilizerFails, IsImmobilizerEnabled).
        /// </summary>
        public static DemoClient DemoServer
        {
            get
            {
                var dataService = typeof(App).GetField("DataService", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return (DemoClient)dataService.GetType().GetField("Remote", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dataService);
            }
        }

        /// <summary>Waits until an alert with this title has been shown (and answered) after the first `after` alerts.</summary>
        public static ShownAlert WaitForAlert(string title, int after = 0, int seconds = 10)
        {
            AppSession.WaitUntil(() => Platform.Alerts.Skip(after).Any(a => a.Title == title && a.Answer != null), seconds);
            return Platform.Alerts.Skip(after).First(a => a.Title == title);
        }
    }
}
