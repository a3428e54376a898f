/*
 * Backs a searchable geofence list. It loads geofences from App.DataService into Geofences,
 * derives FilteredGeofences from the search text, and opens one shared GeofenceDetailsPage to add
 * or edit a geofence. Loading, refreshing and deleting each end by reapplying or raising the
 * derived state: FilteredGeofences, NoResults, IsRefreshing and CanAddGeofence. Selection drives
 * navigation: setting SelectedGeofence opens the details page and then clears itself, while
 * isNavigatingToDetails blocks a second navigation until the first finishes. Saves on the details
 * page come back through its GeofenceSaved event as a full reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class GeofenceListViewModel : BaseViewModel
    {
        /// <summary>
        /// Created lazily by InitDetailsPage and kept for the life of this view model.
        /// </summary>
        private GeofenceDetailsPage geofenceDetailsPage;
        private string searchText;
        private ObservableCollection<Geofence> geofences;
        private ObservableCollection<Geofence> filteredGeofences;
        /// <summary>
        /// True from the start of GotoGeofenceDetails until its finally block; while it is set, a
        /// new selection is stored but does not navigate.
        /// </summary>
        private bool isNavigatingToDetails;

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public Command AddGeofenceCommand => new Command(AddGeofence);
        public Command<Geofence> DeleteGeofenceCommand => new Command<Geofence>(async geofence => await DeleteGeofence(geofence));

        #endregion

        public GeofenceListViewModel()
        {
            // Pull-to-refresh discards the loaded list and fetches it again.
            PullToRefreshCommand = new Command(async () => await RefreshGeofences());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            CanAddGeofence = true;
        }

        /// <summary>
        /// The details page is built once and reused for every add and edit, so the GeofenceSaved
        /// handler is attached only once. Creation runs on the main thread because it builds a page,
        /// and the returned task ends once the page exists.
        /// </summary>
        private async Task InitDetailsPage()
        {
            if (geofenceDetailsPage == null)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    geofenceDetailsPage = new GeofenceDetailsPage();
                    geofenceDetailsPage.ViewModel.GeofenceSaved += async (s, e) =>
                    {
                        await RefreshGeofences();
                    };
                });
            }
        }

        public string PageTitle => AppResources.Geofences;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still refilters,
                // while assigning the same text again does nothing.
                if (!string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    searchText = value;
                    RaisePropertyChanged(nameof(SearchText));

                    SearchGeofences(searchText);
                }
            }
        }

        public void ResetGeofences()
        {
            // Rebuilds FilteredGeofences from whatever Geofences now holds, using the current
            // search text.
            SearchGeofences(SearchText);
        }

        public ObservableCollection<Geofence> Geofences
        {
            get { return geofences; }
            set
            {
                // ObservableCollection compares by reference here, so assigning a different
                // collection with equal contents still raises a change.
                if (!Equals(Geofences, value))
                {
                    geofences = value;
                    RaisePropertyChanged(nameof(Geofences));
                }
            }
        }

        public ObservableCollection<Geofence> FilteredGeofences
        {
            // https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/data-binding/change-notification
            // refer to: Options for change notification on collection properties
            // RaisePropertyChanged(nameof(FilteredGeofences)) doesn’t refresh the collection view so we use FilteredGeofences == null check to show EmptyView
            get { return filteredGeofences; }
            set
            {
                if (!Equals(FilteredGeofences, value))
                {
                    filteredGeofences = value;
                    // NoResults is computed from this collection, so its change is raised together
                    // with it.
                    RaisePropertyChanged(nameof(NoResults));
                    RaisePropertyChanged(nameof(FilteredGeofences));
                }
            }
        }

        /// <summary>
        /// Null means not loaded yet, so the empty view stays hidden before the first load and
        /// during a refresh; it is true only for a loaded, empty list.
        /// </summary>
        public bool NoResults => FilteredGeofences != null && !FilteredGeofences.Any() && !IsRefreshing;

        private bool canAddGeofence = true;
        /// <summary>
        /// Kept false while a load or a navigation runs, and set back to true in their finally
        /// blocks.
        /// </summary>
        public bool CanAddGeofence
        {
            get { return canAddGeofence; }
            set
            {
                if (canAddGeofence != value)
                {
                    canAddGeofence = value;
                    RaisePropertyChanged(nameof(CanAddGeofence));
                }
            }
        }

        Geofence selectedGeofence;
        public Geofence SelectedGeofence
        {
            get { return selectedGeofence; }
            private set
            {
                if (!Equals(selectedGeofence, value))
                {
                    // After navigation starts, the field is reset to null, so tapping the same
                    // geofence again still counts as a change.
                    selectedGeofence = value;
                    RaisePropertyChanged(nameof(SelectedGeofence));

                    // A selection that arrives while a navigation is underway stays stored in the
                    // field and does not open a second page.
                    if (isNavigatingToDetails)
                        return;

                    // GotoGeofenceDetails is async void, so it returns at its first await and the
                    // reset below runs while the page is still being prepared;
                    // isNavigatingToDetails is already true by then.
                    if (selectedGeofence != null)
                        GotoGeofenceDetails(selectedGeofence);

                    // Forces the navigation
                    selectedGeofence = null;
                    RaisePropertyChanged(nameof(SelectedGeofence));
                }
            }
        }

        /// <summary>
        /// Clearing first matters when an earlier pick stayed stored because it arrived during a
        /// navigation; otherwise picking that same geofence again would pass the Equals check and
        /// not navigate.
        /// </summary>
        public void SetSelectedGeofence(Geofence geofence)
        {
            // Forces the navigation
            if (SelectedGeofence != null)
                SelectedGeofence = null;

            SelectedGeofence = geofence;
        }

        void AddGeofence()
        {
            // With no argument, the details page opens in new-geofence mode.
            GotoGeofenceDetails();
        }

        async Task DeleteGeofence(Geofence geofence)
        {
            try
            {
                await Task.Delay(100);
                // The row is removed from the shown and the full list before the data service call;
                // if the delete reports failure, the alert is shown and the list reloads from the
                // service to bring the row back.
                FilteredGeofences.Remove(geofence);
                // When no search is active, FilteredGeofences and Geofences are the same
                // collection, so this second Remove finds nothing.
                Geofences?.Remove(geofence);

                // Only a false result triggers the alert and the reload; a thrown exception is
                // only logged, and the row stays removed.
                if (!await App.DataService.DeleteGeofence(geofence))
                {
                    await App.DisplayAlert(nameof(DeleteGeofence), AppResources.DeleteFailed, AppResources.TryAgainLater, AppResources.Ok);
                    await RefreshGeofences();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, GetType().Name + '/' + nameof(DeleteGeofence), ex?.ToString(), ex);
            }
            finally
            {
                IsRefreshing = false;
                // Removing the last row does not raise NoResults by itself, so it is raised here
                // for the empty view.
                RaisePropertyChanged(nameof(NoResults));
            }
        }

        private async void GotoGeofenceDetails(Geofence geofence = null)
        {
            try
            {
                // Set before the first await, so a selection change that arrives during the awaits
                // below does not start another navigation.
                isNavigatingToDetails = true;

                CanAddGeofence = false;

                await InitDetailsPage();

                // The page is reused, so map elements and view-model state from the previous
                // geofence are cleared first.
                geofenceDetailsPage.ClearMapElements();
                geofenceDetailsPage.ViewModel.Clear();

                // New mode
                if (geofence == null)
                {
                    await geofenceDetailsPage.ViewModel.InitNewGeofence();
                }
                else
                {
                    // In edit mode, the existing geofence object is handed to the details view
                    // model.
                    geofenceDetailsPage.ViewModel.SelectedGeofence = geofence;
                }

                await App.PushModal(geofenceDetailsPage);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, GetType().Name + '/' + nameof(GotoGeofenceDetails), ex?.ToString(), ex);
            }
            finally
            {
                // Reached after PushModal completes or after a logged failure, so selection and
                // the add button work again in both cases.
                isNavigatingToDetails = false;
                CanAddGeofence = true;
            }
        }

        public void SearchGeofences(string searchText)
        {
            // Before the first load there is nothing to filter, and FilteredGeofences keeps its
            // current value.
            if (Geofences == null)
                return;

            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Empty or whitespace-only text shows the full list as the same collection
                // instance, not a copy.
                FilteredGeofences = Geofences;
            }
            else
            {
                // A geofence is kept when its normalized name or address contains the normalized
                // text; the result is a new collection, so later removals from it do not touch
                // Geofences.
                FilteredGeofences =
                    new ObservableCollection<Geofence>(Geofences.Where(b =>
                        b.Name.NormalizeForSearch().Contains(searchText.NormalizeForSearch()) ||
                        b.Address.NormalizeForSearch().Contains(searchText.NormalizeForSearch())));
            }

            RaisePropertyChanged(nameof(NoResults));
        }

        public void InitGeofences()
        {
            // Sets the refreshing flag only when nothing is loaded yet, and leaves an existing
            // list in place.
            if (Geofences == null)
                IsRefreshing = true;
        }

        public async Task RefreshGeofences()
        {
            // Drops the old list before fetching; if the fetch throws, Geofences stays null and
            // later searches return early.
            Geofences = null;
            await LoadGeofences(refresh: true);
            IsRefreshing = false;
        }

        async Task LoadGeofences(bool refresh = false)
        {
            try
            {
                CanAddGeofence = false;

                if (Geofences == null || refresh)
                {
                    // This local shadows the property, so the property is written through
                    // this.Geofences; a null result becomes an empty collection, which lets
                    // NoResults turn true.
                    var Geofences = await App.DataService.GetGeofences();

                    if (Geofences == null)
                        this.Geofences = new ObservableCollection<Geofence>();
                    else
                        this.Geofences = new ObservableCollection<Geofence>(Geofences);
                }

                // Builds the shared details page ahead of the first add or edit, which attaches
                // its saved-event reload.
                await InitDetailsPage();

                // Applies the current SearchText again, so the list keeps matching the search box.
                SearchGeofences(SearchText);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, GetType().Name + '/' + nameof(LoadGeofences), ex?.ToString(), ex);
            }
            finally
            {
                // Reset here even after a failure, so the refresh indicator and the add button do
                // not stay stuck.
                IsRefreshing = false;
                CanAddGeofence = true;
                RaisePropertyChanged(nameof(NoResults));
            }
        }
    }
}
