/*
 * Segmented tab bar: each entry of Tabs becomes a framed label in a horizontal row inside a
 * rounded, bordered Frame. Tapping a label selects by its text, highlights it and writes its
 * position to SelectedTabIndex, and a binding that changes SelectedTabIndex selects the same way
 * through the property callback. Replacing Tabs, or changing an observable Tabs collection,
 * rebuilds every label. Width changes split the width equally among the labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class TabsControl : ContentView
    {
        #region Styles
        public int FontSize
        {
            get => fontSize;
            set
            {
                if (fontSize == value)
                    return;
                fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }
        /// <summary>
        /// New labels take this size when they are created; changing it later does not resize
        /// labels that already exist.
        /// </summary>
        private int fontSize = 15;
        #endregion
        private StackLayout tabLayout;

        public StackLayout TabLayout
        {
            get => tabLayout;
            set
            {
                if (Equals(tabLayout, value))
                    return;
                tabLayout = value;
                // The container is built from TabLayout, so a new layout also announces a new
                // container.
                OnPropertyChanged(nameof(StaticTabsContainer));
                OnPropertyChanged(nameof(TabLayout));
            }
        }

        public TabsControl()
        {
            TabLayout = new StackLayout
                {
                    Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                    Spacing = 0
                }
                .CenterExpandHorizontal().Height(32f);
            
            // The layout must exist before this call, because the container wraps it and SetTabs
            // fills it from the default empty Tabs.
            SetTabsContainer();
        }


        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Selection is applied again once a renderer is attached, so the highlight shows for a
            // SelectedTabIndex set earlier.
            if (string.Equals(propertyName, "Renderer", StringComparison.Ordinal))
                SetSelectedTab(SelectedTabIndex);
            // Width is -1 before layout; labels are sized only once a real width arrives.
            if(string.Equals(propertyName, "Width", StringComparison.Ordinal))
                UpdateStaticLayout();
        }

        /// <summary>
        /// A binding sets the value without the setter, so the highlight follows it here.
        /// </summary>
        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(
            nameof(SelectedTabIndex), typeof(int), typeof(TabsControl), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TabsControl) bindable).SetSelectedTab((int) newValue));

        public int SelectedTabIndex
        {
            get { return (int) GetValue(SelectedTabIndexProperty); }
            set
            {
                if (SelectedTabIndex == value)
                    return;

                SetValue(SelectedTabIndexProperty, value);
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public static readonly BindableProperty TabsProperty = BindableProperty.Create(
            nameof(Tabs), typeof(ICollection),
            typeof(TabsControl), new List<object>(), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                // Old and new collections are passed so the collection-change subscription can
                // move from one to the other.
                TabsChanged(bindable, (ICollection) oldValue, (ICollection) newValue);
            });

        public ICollection Tabs
        {
            get { return (ICollection) GetValue(TabsProperty); }
            set
            {
                if (Equals(Tabs, value))
                    return;
                SetValue(TabsProperty, value);
                OnPropertyChanged(nameof(Tabs));
            }
        }

        private static void TabsChanged(BindableObject bindable, ICollection oldValue, ICollection newValue)
        {
            var tabs = (TabsControl) bindable;
            // Unsubscribing from the old collection keeps it from rebuilding this control after it
            // has been replaced.
            if (oldValue != null && oldValue is System.Collections.Specialized.INotifyCollectionChanged)
                ((System.Collections.Specialized.INotifyCollectionChanged) oldValue).CollectionChanged -=
                    tabs.OnTabsCollectionChanged;
            if (newValue != null)
            {
                tabs.SetTabs();
                // Only collections that raise change events are watched; a plain list is read
                // once, when it is assigned.
                if (tabs.Tabs is System.Collections.Specialized.INotifyCollectionChanged) 
                    ((System.Collections.Specialized.INotifyCollectionChanged) tabs.Tabs).CollectionChanged +=
                        tabs.OnTabsCollectionChanged;
            }
        }

        private void OnTabsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetTabs();
        }

        public void SetTabsContainer()
        {
            Content = StaticTabsContainer;
            SetTabs();
        }

        public void SetTabs()
        {
            // Every change rebuilds all labels from scratch, using each entry's ToString as the
            // caption.
            TabLayout.Children.Clear();
            foreach (var tabText in Tabs)
                TabLayout.Children.Add(CreateTabItem(tabText.ToString()));
            UpdateStaticLayout();
        }

        private TabItem CreateTabItem(string text)
        {
            var tabItem = new TabItem(text, fontSize);
            // Selection is by caption, so tabs with the same text are highlighted together.
            tabItem.OnTapped += (s, e) => { SetSelectedTab((s as TabItem).Text); };
            return tabItem;
        }

        private void SetSelectedTab(int tabIndex)
        {
            // An index past the last tab is ignored; for example, with 3 tabs, index 3 returns
            // because 3 > 2.
            if (tabIndex > TabLayout.Children?.Count - 1)
                return;
            var tabItem = (TabItem) TabLayout.Children[tabIndex];
            SetSelectedTab(tabItem.Text);
        }

        private void SetSelectedTab(string text)
        {
            // Tabs at positions 0, 2, 4 and so on get the border colour while every tab is reset
            // to the unselected look.
            var isEven = true;
            foreach (var child in TabLayout.Children)
            {
                var tabItem = (TabItem) child;
                tabItem.BackgroundColor = Colors.Transparent;
                tabItem.TextColor = Styles.TextColor;
                if(isEven)
                    tabItem.BorderColor = Colors.Blue;
                isEven = !isEven;

                if (tabItem.Text != text)
                    continue;
                
                tabItem.BackgroundColor = Colors.Blue;
                tabItem.TextColor = Colors.White;
                // Setting the index runs the property callback, which calls this method once more;
                // that second pass finds the index unchanged and stops there. With duplicate
                // captions, the index ends on the last match.
                SelectedTabIndex = TabLayout.Children.IndexOf(tabItem);
            }

        }

        /// <summary>
        /// Each read builds a new Frame around the same TabLayout.
        /// </summary>
        private Frame StaticTabsContainer => new Frame
        {
            HasShadow = false,
            BackgroundColor = Colors.Transparent,
            CornerRadius = 6,
            BorderColor = Colors.Blue,
            Padding = 0,
            IsClippedToBounds = true,
            Content = TabLayout,
        };
        
        private void UpdateStaticLayout()
        {
            // Skips sizing with no tabs or before layout has given a positive width.
            if (TabLayout?.Children == null || !TabLayout.Children.Any() || Width <= 0)
                return;
            
            foreach (var child in TabLayout.Children)
                child.WidthRequest = Width / TabLayout.Children.Count;

            // Narrow bars under 300 wide drop to 12, so a width of 280 gives 12 and 360 gives 15.
            FontSize = Width > -1 && Width < 300 ? 12 : 15;
        }

        /// <summary>
        /// Frame around a single centered label; its caption is fixed at construction and exposed
        /// read-only through Text.
        /// </summary>
        public class TabItem : Frame
        {
            private readonly Label label;

            public event EventHandler OnTapped;

            public TabItem(string text, int fontSize)
            {
                HasShadow = false;
                BackgroundColor = Color.Transparent;
                Padding = 0;
                CornerRadius = 0;
                
                var margin = 5;
                var dotnetBug = LineBreakMode.TailTruncation;
                label = (new Label() { Text = text, TextColor = Color.Blue, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = dotnetBug }).FontSize(fontSize).Margin(margin, 0);
                Content = label;
                // A single tap raises OnTapped with this frame as the sender and null event args.
                GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnTapped?.Invoke(this, null)) });
            }

            public string Text => label.Text;
            
            public Color TextColor 
            {
                get => label.TextColor;
                set
                {
                    if (TextColor == value)
                        return;
                    label.TextColor = value;
                    OnPropertyChanged(nameof(TextColor));
                }
            }
        }

        public static class Colors
        {
            /// <summary>
            /// Blue is taken from Styles.TextColor when the class is first used.
            /// </summary>
            public static Color Blue = Styles.TextColor;
            public static Color Transparent = Color.Transparent;
            public static Color White = Color.White;
        }
    }
}
