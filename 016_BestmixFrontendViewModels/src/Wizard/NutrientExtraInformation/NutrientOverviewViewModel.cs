/*
 * Final page of the extra-nutrient-information wizard: it builds every combination of the
 * nutrients, constraint types and information properties chosen on earlier pages and lists them in
 * a selectable grid. Combinations already present in the existing set are dropped. All remaining
 * rows start checked. The rows are built once on initialization and rebuilt on activation whenever
 * the shared state's pending-changes flag is set, with the flag cleared afterwards. Finishing does
 * no work of its own and reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Wizard.NutrientExtraInformation;

public class NutrientOverviewViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly NorrorelTranslateToken _displayToken;
    private readonly ISharedPendingChanges _sharedState;
    /// <summary>
    /// Combinations that already exist; they are compared with `CustomValueComparer` and removed
    /// from the generated rows.
    /// </summary>
    private readonly ISet<ExtraNutrientInformationValue> _existingNutrientInformationValues;
    /// <summary>
    /// Rows currently shown in the grid; they are replaced on every rebuild so the view-load and
    /// re-check steps see the same list.
    /// </summary>
    private List<ExtraNutrientInformationValue> _filteredRows;
    private SelectCustomFromListControlViewModel<ListNutrient, ExtraNutrientInformationValue> _selectCustomFromListControlViewModel;

    public override NorrorelTranslateToken DisplayToken => _displayToken;

    public SelectCustomFromListControlViewModel<ListNutrient, ExtraNutrientInformationValue> SelectCustomFromListControlViewModel
    {
        get => _selectCustomFromListControlViewModel;
        private set
        {
            // Skips the assignment and change notifications when the same control is set again.
            if (Equals(_selectCustomFromListControlViewModel, value))
            {
                return;
            }

            _selectCustomFromListControlViewModel = value;
            // `SelectedItems` reads through this control, so its change is raised too whenever the
            // control is replaced.
            OnPropertyChanged(nameof(SelectedItems));
            OnPropertyChanged(nameof(SelectCustomFromListControlViewModel));
        }
    }

    public IEnumerable<ExtraNutrientInformationValue> SelectedItems => SelectCustomFromListControlViewModel?.SelectedItems;

    public NutrientOverviewViewModel(ISharedPendingChanges sharedState, ISet<ExtraNutrientInformationValue> existingNutrientInformationValues, NorrorelTranslateToken displayToken)
    {
        if (sharedState == null || existingNutrientInformationValues == null)
        {
            // The display token is not checked; only the shared state and existing set are
            // required.
            throw new ArgumentNullException();
        }

        _sharedState = sharedState;
        _displayToken = displayToken;
        _existingNutrientInformationValues = existingNutrientInformationValues;
    }

    private NorrorelGridContext<ExtraNutrientInformationValue> CreateItemsContext()
    {
        var context = new NorrorelGridContext<ExtraNutrientInformationValue>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code, null);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText, null);
        // The extended description column exists but starts hidden.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText, null).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue, null);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.InformationProperty.DisplayValue, null);
        return context;
    }

    private SelectCustomFromListControlViewModel<ListNutrient, ExtraNutrientInformationValue> CreateSelectFromListControlViewModel()
    {
        _filteredRows = CalculateNutrientInformationValueRows(_existingNutrientInformationValues);
        var selectFromListContext = new SelectFromListContext<ExtraNutrientInformationValue>
        {
            CustomItems = _filteredRows,
            CustomContext = CreateItemsContext()
        };
        // Each row maps to its `Nutrient` as the entity the selection control works with.
        return new SelectCustomFromListControlViewModel<ListNutrient, ExtraNutrientInformationValue>(true, row => row.Nutrient, selectFromListContext, null, null, null, null);
    }

    private List<ExtraNutrientInformationValue> CalculateNutrientInformationValueRows(ISet<ExtraNutrientInformationValue> existingNutrientInformationValues)
    {
        var nutrientsPage = Wizard.GetPage<SelectWithListControlViewModel<ListNutrient>>();
        var valueTypesPage = Wizard.GetPage<IHasEnumSelectionValues<BestmixFormulaNutrientValueType>>();
        var propertiesPage = Wizard.GetPage<IHasEnumSelectionValues<BestmixNutrientConstraintProperty>>();

        var nutrientIds = GetNutrientIds(nutrientsPage);
        // These queries are deferred, so the selected enum values are re-read each time the loops
        // below enumerate them.
        var constraintTypeNames = valueTypesPage.EnumSelectionValues.Where(x => x.IsSelected).Select(x => x.Value.Name);
        var informationPropertyNames = propertiesPage.EnumSelectionValues.Where(x => x.IsSelected).Select(x => x.Value.Name);

        var rows = new List<ExtraNutrientInformationValue>();
        // Produces the cross product: e.g. 2 nutrients × 3 constraint types × 2 properties gives
        // 12 rows before existing ones are removed; an empty selection on any page gives no rows.
        foreach (var nutrientId in nutrientIds)
        {
            foreach (var constraintTypeName in constraintTypeNames)
            {
                foreach (var informationPropertyName in informationPropertyNames)
                {
                    rows.Add(new ExtraNutrientInformationValue
                    {
                        NutrientId = nutrientId,
                        ConstraintTypeName = constraintTypeName,
                        InformationPropertyName = informationPropertyName
                    });
                }
            }
        }

        // `Except` also yields each distinct row once, so duplicate combinations collapse.
        return rows.Except(existingNutrientInformationValues, ExtraNutrientInformationValue.CustomValueComparer).ToList();
    }

    private IEnumerable<int> GetNutrientIds(SelectWithListControlViewModel<ListNutrient> nutrientsPage)
    {
        // Uses the nutrients page selection when its list control exists, otherwise the nutrient
        // ids held by `SharedNutrientSettings`, and finally an empty list.
        return nutrientsPage.ListControlViewModel?.SelectedItems.Select(x => x.Id)
               ?? (_sharedState as SharedNutrientSettings)?.NutrientInformationValues.Select(x => x.NutrientId)
               ?? new List<int>();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        SelectCustomFromListControlViewModel = CreateSelectFromListControlViewModel();
        // Rows were just built from the current selections, so a pending flag set earlier must not
        // trigger an immediate rebuild on activation.
        _sharedState.HasPendingChanges = false;
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        // Every generated row starts checked once the view exists.
        ApplyCheckedStateForRows(_filteredRows);
    }

    public override Task OnActivated()
    {
        if (_sharedState.HasPendingChanges)
        {
            // Another page changed a selection, so the combinations are recalculated, the grid
            // contents are replaced and all rows are checked again.
            RepopulateRows();
            _sharedState.HasPendingChanges = false;
        }

        return Task.CompletedTask;
    }

    private void RepopulateRows()
    {
        _filteredRows = CalculateNutrientInformationValueRows(_existingNutrientInformationValues);
        SelectCustomFromListControlViewModel.Repopulate(_filteredRows);
        ApplyCheckedStateForRows(_filteredRows);
    }

    private void ApplyCheckedStateForRows(List<ExtraNutrientInformationValue> rows)
    {
        // Rows are checked by their `DomainKey`, not by object reference.
        var domainKeys = rows.Select(row => row.DomainKey).ToList();
        SelectCustomFromListControlViewModel.ApplyCheckedStateForSelection(domainKeys);
    }

    public virtual Task<bool> OnFinish()
    {
        // Virtual so a derived page can do the finishing work; here it just allows finishing.
        return Task.FromResult(true);
    }

    /// <summary>
    /// The button that jumps to this page reuses the page's own display token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Add;

    public bool FinishFast => false;
}
