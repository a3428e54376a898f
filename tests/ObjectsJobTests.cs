using System.Collections.Generic;
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// One Demo login for the Objects tab and the unit and route details opened from it.
    /// </summary>
    public sealed class ObjectsSession
    {
        public ObjectsSession()
        {
            App = Ui.LoginDemo();
            List = App.TabsPage.GetView<UnitListView>();
            ShowList();
            AppSession.WaitUntil(() => Vm.GroupedUnits.Count == 2);
        }

        /// <summary>The tab bar on screen (the online one).</summary>
        public List<BottomTabView> Tabs() => OnScreen.All<BottomTabView>(App.TabsPage.FindByName<Grid>("Tabs"));

        /// <summary>Closes the pages open over the tabs, then taps the Objects tab unless its list is shown.</summary>
        public void ShowList()
        {
            while (OnScreen.Read(() => App.ActivePage) is Page page && !(page is CustomTabPage))
            {
                Close(page);
            }
            if (OnScreen.Read(() => App.ActiveView) != List)
            {
                Ui.Tap(Tabs()[List.Index]);
            }
            AppSession.WaitUntil(() => App.ActiveView == List && List.IsVisible);
        }

        public App App { get; }
        public UnitListView List { get; }
        public UnitListViewModel Vm => List.ViewModel;

        public string[] Rows() => OnScreen.Read(() => Vm.GroupedUnits.Select(u => u.UnitName).ToArray());

        /// <summary>Taps a row of the list: a group header expands or collapses, a unit opens.</summary>
        public void TapRow(string name) => OnScreen.TapRow(List, name);

        /// <summary>Opens a unit of the group (expanding it first) and waits for its details.</summary>
        public UnitDetailsPage Open(string group, string unit)
        {
            ShowList();
            Ui.Run(() => Vm.SearchText = "");
            if (!Rows().Contains(unit))
            {
                TapRow(group);
            }
            TapRow(unit);
            // Loaded when the page shows this unit's dashboard (the demo names the unit in it).
            AppSession.WaitUntil(() => App.ActivePage is UnitDetailsPage page && !page.ViewModel.IsBusy
                && (page.ViewModel.Dashboard?.Vehicle?.Name ?? page.ViewModel.Dashboard?.Equipment?.Name) == unit);
            return (UnitDetailsPage)OnScreen.Read(() => App.ActivePage);
        }

        /// <summary>Closes a details page with its bottom close button.</summary>
        public void Close(Page page)
        {
            OnScreen.Click(OnScreen.First<CloseButtonBottom>(page));
            AppSession.WaitUntil(() => App.ActivePage != page);
        }
    }

    [CollectionDefinition("Objects")]
    public class ObjectsCollection : ICollectionFixture<ObjectsSession>
    {
    }

    [Collection("Objects")]
    public class ObjectsJobTests
    {
        readonly ObjectsSession objects;

        public ObjectsJobTests(ObjectsSession objects)
        {
            this.objects = objects;
        }

        [Fact]
        public void Objects_GroupHeaderExpandsAndCollapsesItsUnits()
        {
            objects.ShowList();
            Ui.Run(() => objects.Vm.SearchText = "");
            if (objects.Rows().Length > 2)
            {
                objects.TapRow(objects.Rows().Contains("Audi 0") ? "Group1" : "My Objects");
            }
            Assert.Equal(new[] { "My Objects", "Group1" }, objects.Rows());

            objects.TapRow("My Objects");
            Assert.Equal(new[] { "My Objects", "Audi 97", "Audi 98", "Group1" }, objects.Rows());

            objects.TapRow("My Objects");
            Assert.Equal(new[] { "My Objects", "Group1" }, objects.Rows());
        }

        [Fact]
        public void Objects_SearchByGroupListsItsUnits()
        {
            objects.ShowList();
            Ui.Run(() => objects.Vm.SearchText = "group 1");

            Assert.Equal(new[] { "Audi 0", "Audi 1", "Audi 3" }, objects.Rows());
            Assert.DoesNotContain(true, objects.Vm.GroupedUnits.Select(u => u.IsGroup));
            Ui.Run(() => objects.Vm.SearchText = "");
        }

        [Fact]
        public void Objects_TappingAUnitOpensItsDetails()
        {
            var page = objects.Open("My Objects", "Audi 97");

            Assert.Contains("Audi 97", OnScreen.Texts(page));
            Assert.Same(page, Platform.ShownPage);
            objects.Close(page);
            AppSession.WaitUntil(() => objects.App.ActivePage is CustomTabPage);
            Assert.Same(objects.List, objects.App.ActiveView);
        }
    }
}
