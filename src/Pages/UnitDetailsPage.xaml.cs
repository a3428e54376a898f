/*
 * Code-behind for a Xamarin.Forms page bound to UnitDetailsViewModel. It attaches code-built
 * templates to two collection views, sets the view model's IsDetaching flag as the page appears
 * and disappears, and passes taps and clicks on to the view model or App. Swipe handlers recolor
 * the immobilizer button to match the swipe item being revealed.
 */
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitDetailsPage : BasePage<UnitDetailsViewModel>
    {
        public UnitDetailsPage()
        {
            InitializeComponent();
            // Templates are set after InitializeComponent because the named views only exist once
            // the XAML has loaded.
            CollectionView.ItemTemplate = CreateRideTemplate();
            CollectionView.FooterTemplate = CreateLoadingMoreTemplate();
            EventsCollectionView.ItemTemplate = CreateEventTemplate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Cleared on every appearance; OnDisappearing sets it again before the base call.
            ViewModel.IsDetaching = false;

            if (App.HasUnsafeArea == true)
            {
                // Raises the close button above the bottom safe-area inset.
                BottomCloseButton.Margin = new Thickness(0, 0, 0, App.SafeAreaInset.Bottom);
            }
        }

        protected override void OnDisappearing()
        {
            ViewModel.IsDetaching = true;
            base.OnDisappearing();
        }

        public void LoadData()
        {
            // Returns at once; the view model's load runs on the thread pool without being
            // awaited.
            Task.Run(async () => await ViewModel.LoadData());
        }

        public void Reset()
        {
            ViewModel.Rides = null;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The tap parameter is cast straight to Ride, so it must be bound to a Ride.
            var ride = (Ride)((TappedEventArgs)e).Parameter;
            ViewModel.OpenRoute(ride);
        }

        void CloseButton_Clicked(System.Object sender, System.EventArgs e)
        {
            App.Instance.CloseDetailsPage();
        }

        void ImmobilizerButton_SwipeStarted(System.Object sender, Xamarin.Forms.SwipeStartedEventArgs e)
        {
            if (e.SwipeDirection == SwipeDirection.Up)
            {
                // An upward swipe takes the first right item's color; any other direction takes
                // the first left item's.
                ImmobilizerButton.BackgroundColor = ((SwipeItemView)ImmobilizerButton.RightItems[0]).BackgroundColor;
            }
            else
            {
                ImmobilizerButton.BackgroundColor = ((SwipeItemView)ImmobilizerButton.LeftItems[0]).BackgroundColor;
            }
        }

        void ImmobilizerButton_SwipeChanging(System.Object sender, Xamarin.Forms.SwipeChangingEventArgs e)
        {

        }

        void ImmobilizerButton_SwipeEnded(System.Object sender, Xamarin.Forms.SwipeEndedEventArgs e)
        {

            // Same color rule as SwipeStarted, applied again when the swipe ends.
            if (e.SwipeDirection == SwipeDirection.Up)
            {
                ImmobilizerButton.BackgroundColor = ((SwipeItemView)ImmobilizerButton.RightItems[0]).BackgroundColor;
            }
            else
            {
                ImmobilizerButton.BackgroundColor = ((SwipeItemView)ImmobilizerButton.LeftItems[0]).BackgroundColor;
            }
        }
    }
}
