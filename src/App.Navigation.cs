/*
 * Navigation helpers on App that reset to the root and then either show one cached unit-details
 * page modally, optionally opening a ride's route, or switch to the message tab and load a
 * message.
 */
using System.Threading.Tasks;
using System.Linq;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Galdelin.Valroren.Pro.Core
{
  public partial class App : Application
  {
    public async Task GotoUnitDetailsPage(int unitId, int rideId = -1)
    {
      Ride ride = null;
      // Created lazily once and reused on later calls.
      if (unitDetailsPage == null)
        unitDetailsPage = new UnitDetailsPage();

      // When the details page is already active, its data is loaded before the main-thread work as
      // well.
      if (ActivePage is UnitDetailsPage)
      {
        await unitDetailsPage.ViewModel.LoadData(unitId);

        if (rideId != -1)
          ride = unitDetailsPage.ViewModel.GetRideFromId(rideId);
      }

      // Posted to the main thread, so the method returns before navigation finishes.
      Device.BeginInvokeOnMainThread(async () => {
        await PopToRoot();
        await PushModalAsync(unitDetailsPage);
        await unitDetailsPage.ViewModel.LoadData(unitId);
        // The default of -1 means no ride route is opened.
        if (rideId != -1)
        {
          ride = unitDetailsPage.ViewModel.GetRideFromId(rideId);
          unitDetailsPage.ViewModel.OpenRoute(ride);
        }
      });
    }

    private void GotoMessagePage(int messageId)
    {
      Device.BeginInvokeOnMainThread(async () => {
        await PopToRoot();
        GotoTab<MessageListView>();
        TabsPage.GetView<MessageListView>().ViewModel.LoadMessage(messageId);
      });
    }

    public void GotoTab<T> ()
    {
      // First throws if no child has exactly type T; subclasses of T do not match.
      TabsPage.CurrentView = TabsPage.Children.First(b => b.GetType() == typeof(T));
    }
  }
}
