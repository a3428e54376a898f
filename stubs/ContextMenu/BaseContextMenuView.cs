// Stand-in for the ContextMenu package: BaseContextMenuView, a row that holds the row's own View and,
// next to it, actions built from ContextTemplate (a delete button in GeofenceListView, the ride-type
// actions in UnitDetailsPage). The app sets View, ContextTemplate and IsAutoCloseEnabled, and binds
// ForceCloseCommand to the row item (Ride.ForceCloseCommand); the view pushes its own close Command into
// that binding, and UnitDetailsViewModel.SetRideType executes it to close the menu. There is no swipe
// gesture without a renderer: ForceOpen/ForceClose let the head or a test open and close the menu the
// way a swipe would, and IsOpen tells whether it is open.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ContextMenu
{
    public abstract class BaseContextMenuView : ScrollView
    {
        public static readonly BindableProperty ViewProperty =
            BindableProperty.Create(nameof(View), typeof(View), typeof(BaseContextMenuView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((BaseContextMenuView)bindable).OnViewChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty ContextTemplateProperty =
            BindableProperty.Create(nameof(ContextTemplate), typeof(DataTemplate), typeof(BaseContextMenuView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((BaseContextMenuView)bindable).OnContextTemplateChanged());

        public static readonly BindableProperty IsAutoCloseEnabledProperty =
            BindableProperty.Create(nameof(IsAutoCloseEnabled), typeof(bool), typeof(BaseContextMenuView), true);

        /// <summary>
        /// OneWayToSource: a binding on this property receives the view's close command.
        /// </summary>
        public static readonly BindableProperty ForceCloseCommandProperty =
            BindableProperty.Create(nameof(ForceCloseCommand), typeof(ICommand), typeof(BaseContextMenuView), null, BindingMode.OneWayToSource);

        /// <summary>
        /// The last menu opened with auto close enabled; opening another such menu closes it.
        /// </summary>
        private static WeakReference<BaseContextMenuView> openMenu;

        private View contextView;
        private bool isOpen;

        protected BaseContextMenuView()
        {
            ContentLayout = new StackLayout
            {
                Spacing = 0
            };
            Content = ContentLayout;
            // A Command (not just an ICommand): the row items declare ForceCloseCommand as Command.
            ForceCloseCommand = new Command(ForceClose);
        }

        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public DataTemplate ContextTemplate
        {
            get => (DataTemplate)GetValue(ContextTemplateProperty);
            set => SetValue(ContextTemplateProperty, value);
        }

        public bool IsAutoCloseEnabled
        {
            get => (bool)GetValue(IsAutoCloseEnabledProperty);
            set => SetValue(IsAutoCloseEnabledProperty, value);
        }

        public ICommand ForceCloseCommand
        {
            get => (ICommand)GetValue(ForceCloseCommandProperty);
            set => SetValue(ForceCloseCommandProperty, value);
        }

        /// <summary>
        /// Whether the context actions are shown.
        /// </summary>
        public bool IsOpen
        {
            get => isOpen;
            private set
            {
                if (isOpen == value)
                {
                    return;
                }
                isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        /// <summary>
        /// Holds View first and then the context content.
        /// </summary>
        protected StackLayout ContentLayout { get; }

        /// <summary>
        /// Shows the context actions, as a swipe would. With auto close enabled, the menu that was
        /// open before closes.
        /// </summary>
        public void ForceOpen()
        {
            if (IsAutoCloseEnabled)
            {
                if (openMenu != null && openMenu.TryGetTarget(out var previous) && previous != this && previous.IsAutoCloseEnabled)
                {
                    previous.ForceClose();
                }
                openMenu = new WeakReference<BaseContextMenuView>(this);
            }
            IsOpen = true;
        }

        public void ForceClose()
        {
            IsOpen = false;
        }

        private void OnViewChanged(View oldView, View newView)
        {
            if (oldView != null)
            {
                ContentLayout.Children.Remove(oldView);
            }
            if (newView != null)
            {
                ContentLayout.Children.Insert(0, newView);
            }
        }

        /// <summary>
        /// The template's content is a child of this view, so it shares the row's BindingContext.
        /// </summary>
        private void OnContextTemplateChanged()
        {
            if (contextView != null)
            {
                ContentLayout.Children.Remove(contextView);
                contextView = null;
            }
            var content = ContextTemplate?.CreateContent();
            contextView = content is ViewCell cell ? cell.View : content as View;
            if (contextView != null)
            {
                ContentLayout.Children.Add(contextView);
            }
        }
    }
}
