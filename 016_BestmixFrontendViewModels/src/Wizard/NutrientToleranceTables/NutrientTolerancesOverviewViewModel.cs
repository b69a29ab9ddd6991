/*
 * Builds the last wizard page, which lists new nutrient tolerance rows for the user to confirm.
 * The rows are every combination of the nutrients, base types, tolerance types and tolerance
 * levels picked on earlier pages, minus rows that already exist. They are shown in a multi-select
 * grid, and the key of each computed row is passed on to be checked. OnInitialized builds the
 * control and the first rows, and OnViewLoaded applies the checked state. A shared pending-changes
 * flag tells OnActivated that earlier pages changed, so it rebuilds the rows and clears the flag.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.NutrientToleranceTables
{
    /// <summary>
    /// Only sharedState and existingNutrientToleranceValues are null-checked; displayToken is
    /// stored as given.
    /// </summary>
    public class NutrientTolerancesOverviewViewModel(
        ISharedPendingChanges sharedState,
        ISet<NutrientToleranceValue> existingNutrientToleranceValues,
        NorrorelTranslateToken displayToken
    )
        : WizardPageViewModelBase, IWizardFinisher
    {
        private readonly NorrorelTranslateToken _displayToken = displayToken;
        private readonly ISharedPendingChanges _sharedState =
            sharedState ?? throw new ArgumentNullException(nameof(sharedState));

        public override NorrorelTranslateToken DisplayToken => _displayToken;

        private readonly ISet<NutrientToleranceValue>
            _existingNutrientToleranceValues = existingNutrientToleranceValues ??
                                               throw new ArgumentNullException(nameof(existingNutrientToleranceValues));

        /// <summary>
        /// Holds the rows from the last calculation. It stays null until OnInitialized runs, so
        /// OnViewLoaded must come after it.
        /// </summary>
        private List<NutrientToleranceValue> _filteredRows;

        private SelectCustomFromListControlViewModel<ListNutrient, NutrientToleranceValue> _selectCustomFromListControlViewModel;

        public SelectCustomFromListControlViewModel<ListNutrient, NutrientToleranceValue>
            SelectCustomFromListControlViewModel
        {
            get => _selectCustomFromListControlViewModel;
            private set
            {
                // SelectedItems is read through this control, so replacing the control also raises
                // a change for SelectedItems.
                if (Equals(_selectCustomFromListControlViewModel, value)) return;
                _selectCustomFromListControlViewModel = value;
                OnPropertyChanged(nameof(SelectedItems));
                OnPropertyChanged(nameof(SelectCustomFromListControlViewModel));
            }
        }

        /// <summary>
        /// Returns null until OnInitialized has created the control.
        /// </summary>
        public IEnumerable<NutrientToleranceValue> SelectedItems =>
            SelectCustomFromListControlViewModel?.SelectedItems;

        private NorrorelGridContext<NutrientToleranceValue> CreateItemsContext()
        {
            NorrorelGridContext<NutrientToleranceValue> c = new();

            c.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            c.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            // This column exists but is hidden at first.
            c.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                .WithIsVisible(false);
            c.AddFieldLabel(BestmixToken.Field_Base, x => x.BaseType.DisplayValue);
            c.AddFieldLabel(BestmixToken.Field_ToleranceType, x => x.ToleranceType.DisplayValue);
            c.AddFieldLabel(BestmixToken.Field_ToleranceLevel, x => x.ToleranceLevel.DisplayValue);

            return c;
        }

        private SelectCustomFromListControlViewModel<ListNutrient, NutrientToleranceValue>
            CreateSelectFromListControlViewModel()
        {
            // The rows are stored in the field as well as passed to the control, so later calls
            // can apply the checked state to the same list.
            _filteredRows = CalculateNutrientToleranceValueRows(_existingNutrientToleranceValues);
            SelectFromListContext<NutrientToleranceValue> selectFromListContext = new()
            {
                CustomItems = _filteredRows, CustomContext = CreateItemsContext()
            };

            // The control runs in multi-select mode. Each row is mapped to its ListNutrient
            // through row.Nutrient.
            return new SelectCustomFromListControlViewModel<
                ListNutrient,
                NutrientToleranceValue>(multiSelectMode: true, row => row.Nutrient,
                selectFromListContext);
        }

        private List<NutrientToleranceValue> CalculateNutrientToleranceValueRows(
            ISet<NutrientToleranceValue> existingNutrientToleranceValues)
        {
            // The earlier pages are found by type from the wizard, so each of them must be
            // registered before this page computes rows.
            SelectWithListControlViewModel<ListNutrient> nutrientsPage = Wizard.GetPage<SelectWithListControlViewModel<ListNutrient>>();
            IHasEnumSelectionValues<BestmixFormulaNutrientValueType> valueTypesPage =
                Wizard.GetPage<IHasEnumSelectionValues<BestmixFormulaNutrientValueType>>();
            IHasEnumSelectionValues<BestmixToleranceType> toleranceTypesPage =
                Wizard.GetPage<IHasEnumSelectionValues<BestmixToleranceType>>();
            IHasEnumSelectionValues<BestmixToleranceLevel> toleranceLevelsPage =
                Wizard.GetPage<IHasEnumSelectionValues<BestmixToleranceLevel>>();

            // If the nutrient page has no list control yet, an empty id list is used, and the
            // result is zero rows.
            IEnumerable<int> selectedNutrients = nutrientsPage.ListControlViewModel?.SelectedItems.Select(x => x.Id) ??
                                                 new List<int>();
            // These queries are lazy. They read the IsSelected flags when the loops enumerate
            // them, not at this line.
            IEnumerable<string> selectedValueTypes = valueTypesPage.EnumSelectionValues.Where(x => x.IsSelected)
                .Select(x => x.Value.Name);
            IEnumerable<string> selectedToleranceTypes = toleranceTypesPage.EnumSelectionValues.Where(x => x.IsSelected)
                .Select(x => x.Value.Name);
            IEnumerable<string> selectedToleranceLevels = toleranceLevelsPage.EnumSelectionValues.Where(x => x.IsSelected)
                .Select(x => x.Value.Name);

            List<NutrientToleranceValue> rows = [];

            // The loops build a cartesian product. For example, 2 nutrients, 2 base types, 1
            // tolerance type and 3 levels give 2×2×1×3 = 12 rows. An empty selection on any page
            // gives no rows.
            foreach (int selectedNutrientId in selectedNutrients)
                foreach (string selectedValueTypeName in selectedValueTypes)
                    foreach (string selectedToleranceTypeName in selectedToleranceTypes)
                        foreach (string selectedToleranceLevelName in selectedToleranceLevels)
                            rows.Add(new NutrientToleranceValue
                            {
                                NutrientId = selectedNutrientId,
                                BaseTypeName = selectedValueTypeName,
                                ToleranceTypeName = selectedToleranceTypeName,
                                ToleranceLevelName = selectedToleranceLevelName
                            });

            // Except drops each candidate that CustomValueComparer treats as equal to an existing
            // value. It also returns distinct rows, so duplicate combinations appear once.
            return rows.Except(existingNutrientToleranceValues, NutrientToleranceValue.CustomValueComparer).ToList();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Rows are computed here, after base initialisation, because the calculation reads the
            // other wizard pages.
            SelectCustomFromListControlViewModel = CreateSelectFromListControlViewModel();

            // The flag is cleared because the rows were just built from the current selections, so
            // the next activation does not rebuild them again.
            _sharedState.HasPendingChanges = false;
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            // The checked state is applied once the view has loaded, using the rows computed in
            // OnInitialized.
            ApplyCheckedStateForRows(_filteredRows);
        }

        public override Task OnActivated()
        {
            // Rows are rebuilt only when another page has set the flag. Otherwise the current rows
            // and their check marks stay as they are.
            if (_sharedState.HasPendingChanges)
            {
                RepopulateRows();
                _sharedState.HasPendingChanges = false;
            }

            return Task.CompletedTask;
        }

        private void RepopulateRows()
        {
            _filteredRows = CalculateNutrientToleranceValueRows(_existingNutrientToleranceValues);
            // The existing control is repopulated rather than replaced, so SelectedItems does not
            // raise a change here.
            SelectCustomFromListControlViewModel.Repopulate(_filteredRows);
            // The new rows are checked again after repopulating.
            ApplyCheckedStateForRows(_filteredRows);
        }

        private void ApplyCheckedStateForRows(List<NutrientToleranceValue> rows)
        {
            // Checked state is matched by each row's DomainKey string.
            List<string> domainKeys = rows.Select(row => row.DomainKey).ToList();
            SelectCustomFromListControlViewModel.ApplyCheckedStateForSelection(domainKeys);
        }

        /// <summary>
        /// Finishing only reports success and does no further work here. Derived pages may override
        /// it.
        /// </summary>
        public virtual Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }
        /// <summary>
        /// The button that leads to the finish step reuses this page's display token as its text.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Add;
        public bool FinishFast => false;
    }
}
