/*
 * Runs a terms-and-conditions page: a command sends acceptance through the data service, and
 * CanAccept tells the page when accepting is allowed. CanAccept stays false until the page calls
 * SetIsBusy, which ends the initial loading state. If the service refuses, an alert is shown and a
 * true answer clears data and closes the details page. On success, navigation to the tab menu
 * happens only when MustAcceptBeforeContinue is set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Helpers;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class TermsAndConditionsViewModel : BaseViewModel
    {
        bool mustAcceptBeforeContinue;
        public Command AcceptCommand
        {
            // Every read of this property builds a new Command instance.
            get => new Command(async () => await Accept());
        }

        bool isPageLoading = true;

        public TermsAndConditionsViewModel()
        {

        }

        /// <summary>
        /// Computed, so it raises no change notice of its own; false while loading, while busy, or
        /// once acceptance is stored locally.
        /// </summary>
        public bool CanAccept => !IsBusy && !LocalStorageHelper.HasAcceptedTandC && !isPageLoading;

        public bool MustAcceptBeforeContinue
        {
            get { return mustAcceptBeforeContinue; }
            set
            {
                if (mustAcceptBeforeContinue == value)
                    return;
                mustAcceptBeforeContinue = value;
                RaisePropertyChanged(nameof(MustAcceptBeforeContinue));
            }
        }

        public void SetIsBusy(bool isBusy)
        {
            // Any call, even with false, ends the loading state for good.
            this.isPageLoading = false;
            this.IsBusy = isBusy;
            // Needed because CanAccept is computed from IsBusy and isPageLoading.
            RaisePropertyChanged(nameof(CanAccept));
        }

        async Task Accept()
        {
            try
            {
                IsBusy = true;
                RaisePropertyChanged(nameof(CanAccept));
                var isAccepted = await App.DataService.AcceptTandC();
                if (!isAccepted)
                {
                    // Clears busy so the alert appears with the button usable again.
                    SetIsBusy(false);
                    var answer = await App.DisplayAlert($"{nameof(TermsAndConditionsViewModel)}/{nameof(Accept)}", AppResources.TermsAndConditions, AppResources.AcceptFailure, AppResources.Cancel, AppResources.Logout);
                    App.Logger.Log(Enums.LogType.Warning, $"{nameof(TermsAndConditionsViewModel)}/{nameof(Accept)}", "Accept T&C failed");
                    if (answer)
                    {
                        App.Instance.ClearData();
                        App.Instance.CloseDetailsPage();
                    }
                }
                if (isAccepted)
                {
                    if (MustAcceptBeforeContinue)
                        await App.Instance.ContinueToTabMenuPage();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown.
                App.Logger.Log(Enums.LogType.Exception, $"{nameof(TermsAndConditionsViewModel)}/{nameof(Accept)}", ex.ToString(), ex);
            }
            finally
            {
                // Runs on success, failure and exception alike.
                IsBusy = false;
                // Notifies the page so the accept button's enabled state is re-evaluated.
                RaisePropertyChanged(nameof(CanAccept));
            }
        }
    }
}
