/*
 * Lists units in groups and opens one shared details page for a chosen unit. Setting
 * SelectedGroupedUnit is the entry point: a group toggles its expansion, while a single unit
 * becomes SelectedUnit and the details page is pushed as a modal. Typing into SearchText filters
 * the grouped list at once.
 */
using System;
using System.Linq;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Pages;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class UnitListViewModel : BaseUnitViewModel
    {
        private Unit selectedGroupedUnit;
        private UnitDetailsPage detailsPage;
        private string searchText;
        private int selectedItemId = -1;

        public UnitListViewModel()
        {
            CanSelectUnit = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Loads groups only when none are present, so returning to this page keeps the current
            // list.
            if (GroupedUnits is null || !GroupedUnits.Any())
                LoadGroupedUnits();
        }

        public Unit SelectedGroupedUnit
        {
            get => selectedGroupedUnit;
            set
            {
                if (Equals(selectedGroupedUnit, value))
                    return;
                selectedGroupedUnit = value;
                RaisePropertyChanged("SelectedGroupedUnit");

                if (selectedGroupedUnit != null)
                    UnitSelected(value);
            }
        }

        private async void UnitSelected(Unit unit)
        {
            try
            {
                if (selectedGroupedUnit.IsGroup)
                {
                    ToggleExpandUnits(unit);
                    // Cleared through the field, so no change is raised and picking the same group
                    // again passes the equality check and toggles it back.
                    selectedGroupedUnit = null;
                    return;
                }

                if (detailsPage is null)
                    detailsPage = new UnitDetailsPage();
                SelectedUnit = unit;
                // selectedItemId starts at -1, so the first unit always loads; reopening the same
                // unit keeps the data already on the page.
                if (SelectedUnit.Id != selectedItemId)
                    detailsPage.LoadData();
                await App.PushModal(detailsPage);
                selectedItemId = SelectedUnit.Id;
            }
            catch (Exception ex)
            {
                App.Logger.LogException($"{nameof(UnitListViewModel)}.{nameof(UnitSelected)}", ex, "");
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;
                searchText = value;
                RaisePropertyChanged("SearchText");
                SearchGroupedUnits(searchText);
            }
        }

        public void ResetUnits()
        {
            SearchGroupedUnits(SearchText);
        }
    }
}
