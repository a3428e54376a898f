using System.Linq;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    public partial class CustomTabPage : BasePage
    {
        private bool isSafeAreaSet;
        private bool hasAppeared;

        /// <summary>
        /// Picks the bar that matches App.OfflineMode.
        /// </summary>
        public Grid CurrentTab
        {
            get
            {
                if (App.OfflineMode)
                {
                    return OfflineTabs;
                }

                return Tabs;
            }
        }
       
        public CustomTabPage()
        {
            InitializeComponent();
            SetTabs();
            SetCurrentView(0);
        }

        public Grid.IGridList<View> Children => Views.Children;

        public View CurrentView
        {
            // The visible view is the current one, and SetCurrentView keeps only one view visible.
            get => Children.FirstOrDefault(b => b.IsVisible);
            set
            {
                if (Equals(CurrentView, value))
                {
                    return;
                }

                // Goes through the index instead of toggling visibility directly, so the tab
                // selection and App.Instance.ActiveView stay in step with the view.
                SetCurrentView(((BaseView)value).Index);

                OnPropertyChanged();
            }
        }

        public T GetView<T>() where T : View, new()
        {
            // Matches the exact type, so a subclass of T is not found. Returns null when there is
            // no match.
            var result = Children.FirstOrDefault(b => b.GetType() == typeof(T));
            if (result == null)
            {
                return default(T);
            }

            return (T)result;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.SetActivePage(this);

            SetSafeAreaInset();

            // Coming back (after a pushed or modal page closes) the current view appears again.
            if (hasAppeared)
                ((BaseView)CurrentView).OnAppearing();
            hasAppeared = true;

            // The bottom padding is applied once, and only on devices that report an unsafe area.
            // It is the inset plus 10, so an inset of 34 gives 44.
            if (!isSafeAreaSet)
            {
                if (App.HasUnsafeArea == true)
                {
                    Tabs.Padding = new Thickness(10, 10, 10, App.SafeAreaInset.Bottom + 10);
                    ((BaseView)CurrentView).OnAppearing();
                    isSafeAreaSet = true;
                }
            }
        }

        public BottomTabView SelectedTab => (BottomTabView)Tabs.Children.First(b => ((BottomTabView)b).IsSelected);


        /// <summary>
        /// Runs once, from the constructor. Each view gets its position in Views as Index, and its
        /// tab carries the same Index, so a tap maps straight back to that view. Every view starts
        /// hidden until SetCurrentView shows one.
        /// </summary>
        private void SetTabs()
        {
            var count = 0;
            foreach (var tab in Children)
            {
                var view = (BaseView)tab;
                view.Index = count;
                view.IsVisible = false;
                var tabView = new BottomTabView
                {
                    Index = count,
                    IconText = view.IconText,
                    IconFont = view.IconFont
                };
                tabView.Tapped += BottomTabView_Tapped;
                tabView.BindingContext = view;
                // Badge and title follow the view itself, because the tab's BindingContext is the
                // view. The badge goes one way: a write-back from the tab (TwoWay by default) would
                // replace the view's binding to its view model's count.
                tabView.Bind(BottomTabView.BadgeCountProperty, "BadgeCount", BindingMode.OneWay);
                tabView.Bind(BottomTabView.TextProperty, "Title");
                Tabs.Children.AddHorizontal(tabView);

                // Only views marked Offline get a second tab in the offline bar, which is the bar
                // shown while offline mode is on.
                if (view.Offline)
                {
                    tabView = new BottomTabView
                    {
                        Index = count,
                        IconText = view.IconText,
                        IconFont = view.IconFont,
                        Padding = 10
                    };
                    tabView.Tapped += BottomTabView_Tapped;
                    tabView.BindingContext = view;
                    tabView.Bind(BottomTabView.BadgeCountProperty, "BadgeCount", BindingMode.OneWay);
                    tabView.Bind(BottomTabView.TextProperty, "Title");
                    OfflineTabs.Children.AddHorizontal(tabView);
                }

                count++;
            }
        }

        /// <summary>
        /// Hides every view and clears selection on the active bar first, so that afterwards
        /// exactly one view is visible and at most one tab is selected (none for a view that has
        /// no tab in the offline bar).
        /// </summary>
        private void SetCurrentView(int viewIndex)
        {
            foreach (var child in Views.Children)
            {
                child.IsVisible = false;
            }

            foreach (var child in CurrentTab.Children)
            {
                ((BottomTabView)child).IsSelected = false;
            }
            
            var currentTab = (BaseView)Views.Children[viewIndex];
            currentTab.IsVisible = true;
            currentTab.OnAppearing();

            App.Instance.ActiveView = currentTab;
            // The tab is found by its Index, since the offline bar holds only the Offline views.
            var selectedTab = (BottomTabView)CurrentTab.Children.FirstOrDefault(b => ((BottomTabView)b).Index == viewIndex);
            if (selectedTab != null)
                selectedTab.IsSelected = true;
        }


        private void BottomTabView_Tapped(object sender, System.EventArgs e)
        {
            TabSelected((BottomTabView)sender);
        }

        private void TabSelected(BottomTabView tabItem)
        {
            if (tabItem == null) return;
            SetCurrentView(tabItem.Index);
        }
    }
}
