/*
 * A Xamarin.Forms ListView whose settings come from its paired XAML file.
 */
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
	public partial class GroupedUnitsListView : ListView
	{
		public GroupedUnitsListView()
		{
			// Applies the XAML markup; without this call its settings are never loaded.
			InitializeComponent();
		}
	}
}
