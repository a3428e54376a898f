// Stand-in for the ContextMenu package: SideContextMenuView, the context menu whose actions sit beside
// the row's View, in a horizontal scroll. GeofenceListView (XAML) and UnitDetailsPage (code) use it as
// the root of their row templates.
using Xamarin.Forms;

namespace ContextMenu.Views
{
    public class SideContextMenuView : BaseContextMenuView
    {
        public SideContextMenuView()
        {
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            ContentLayout.Orientation = StackOrientation.Horizontal;
        }
    }
}
