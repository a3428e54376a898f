/*
 * Code-behind for the message list page. On appearing, it passes new margins for the search frame
 * and the mode indicator through SetSafeAreaTop before calling the view model's OnAppearing.
 * Tapping a row hands that row's Message to SetSelectedMessage.
 */
using System;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListView : BaseView<MessageListViewModel>
    {
        public MessageListView()
        {
            InitializeComponent();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            SearchFrame.Margin = SetSafeAreaTop(new Thickness(10, 20, 10, 10));
            AppModeIndicator.Margin = SetSafeAreaTop(new Thickness(0));

            ViewModel.OnAppearing();
        }

        /// <summary>
        /// This is async void, so an exception from SetSelectedMessage is raised on the UI context
        /// instead of being returned to the gesture.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The row's CommandParameter is bound to its Message.
            await ViewModel.SetSelectedMessage((Message)((TappedEventArgs)e).Parameter);
        }
    }
}
