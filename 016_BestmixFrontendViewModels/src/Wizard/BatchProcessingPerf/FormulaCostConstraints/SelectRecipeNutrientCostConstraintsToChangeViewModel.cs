/*
 * Lets the user build the list of nutrient rows for a batch cost-constraint change. The rows live
 * in the shared state object rather than in this page. A plus button opens a searchable flyout of
 * nutrients the user may read, and each picked nutrient is appended as a row with the OnProduct
 * type and a unit worked out for the working unit system. The grid reads the rows live from the
 * shared state. In the grid the user can change a row's constraint type, which recomputes its
 * unit, or remove rows after confirming. Every change marks both this page and the shared state as
 * having pending changes, and EvaluatePage rejects an empty or duplicated selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints;

public class SelectRecipeNutrientCostConstraintsToChangeViewModel : WizardPageViewModelBase
{
    #region Properties

    /// <summary>
    /// Holds SelectedNutrients, the list that the grid, the add and remove handlers and validation
    /// all read and modify in place.
    /// </summary>
    private readonly RecipeChangeNutrientCostConstraintsSharedState _sharedState;
    /// <summary>
    /// Fixed at construction and used for every unit lookup, both when a row is added and when its
    /// constraint type changes.
    /// </summary>
    private readonly ListUnitSystem _unitSystem;

    private NorrorelMenuItemCollection? _actionButtons = null;
    public NorrorelMenuItemCollection? ActionButtons
    {
        get { return _actionButtons; }
        set
        {
            // Skips PropertyChanged when the same reference is assigned again; assigning a new
            // instance always notifies.
            if (Equals(_actionButtons, value)) return;
            _actionButtons = value;
            OnPropertyChanged(nameof(ActionButtons));
        }
    }

    private NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow>? _nutrientCostConstraintsGridContext = null;
    public NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow>? NutrientCostConstraintsGridContext
    {
        get { return _nutrientCostConstraintsGridContext; }
        set
        {
            if (Equals(_nutrientCostConstraintsGridContext, value)) return;
            _nutrientCostConstraintsGridContext = value;
            OnPropertyChanged(nameof(NutrientCostConstraintsGridContext));
        }
    }

    /// <summary>
    /// The grid's type lookup reads this list through a lambda, so replacing it later affects the
    /// options the grid offers.
    /// </summary>
    private List<BestmixFormulaNutrientValueType>? _possibleNutrientConstraintTypes = null;
    public List<BestmixFormulaNutrientValueType>? PossibleNutrientConstraintTypes
    {
        get { return _possibleNutrientConstraintTypes; }
        set
        {
            if (Equals(_possibleNutrientConstraintTypes, value)) return;
            _possibleNutrientConstraintTypes = value;
            OnPropertyChanged(nameof(PossibleNutrientConstraintTypes));
        }
    }

    public override NorrorelTranslateToken DisplayToken
    {
        get { return BestmixToken.UiLabel_Nutrients; }
    }

    #endregion

    #region Constructor

    public SelectRecipeNutrientCostConstraintsToChangeViewModel(RecipeChangeNutrientCostConstraintsSharedState sharedState)
    {
        _sharedState = sharedState;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Nutrients);
        // Filled once with the non-concentrate value types returned by the helper.
        PossibleNutrientConstraintTypes = FormulaNutrientConstraintHelper.GetAllNonConcentrate(true);
        // Needs ClientContext to be usable while the constructor runs, because the unit system is
        // resolved here and not at initialization.
        _unitSystem = new WorkingDataSet(ClientContext).UnitSystem;
    }

    #endregion

    #region Page control methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // BuildActionButtons
        var actionButtons = new NorrorelMenuItemCollection();
        actionButtons.Add(CreatePlusButton());
        ActionButtons = actionButtons;

        // The grid is built at initialization rather than in the constructor, so
        // NutrientCostConstraintsGridContext stays null until then.
        CreateNutrientCostConstraintsGridContext();
    }

    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // An empty selection fails, and both errors can be reported together. The page passes only
        // when neither check trips.
        var noPairs = !_sharedState.SelectedNutrients.Any();
        // Rows that share a DomainKeyForSelection count as duplicates. For example, adding the
        // same nutrient twice through the plus button yields two matching rows and fails here.
        var duplicatesPresent = _sharedState.SelectedNutrients.GroupBy(r => r.DomainKeyForSelection).Any(g => g.ToList().Count > 1);

        if (noPairs)
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneNutrient);
        }

        if (duplicatesPresent)
        {
            Errors.Add(BestmixToken.UILabel_CannotSelectSameNutrientMoreThanOnce);
        }

        return Task.FromResult(!noPairs && !duplicatesPresent);
    }

    #endregion

    #region Plus button

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var selectNutrientsViewModel = CreateSelectNutrientsViewModel();

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient, selectNutrientsViewModel);
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectNutrientsViewModel()
    {
        var selectViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();

        selectViewModel.Filter = new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
        // The flyout raises EntitiesSelected with the picked nutrients, which are turned into grid
        // rows.
        selectViewModel.EntitiesSelected += async (_, args) => { await PlusButtonEntitiesSelected(args); };

        return selectViewModel;
    }

    private Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args)
    {
        // Adding does not check for nutrients already in the list, so repeats reach the shared
        // list and are rejected only by EvaluatePage.
        var idsToAdd = args.Entities.Select(x => x.Id).ToList();

        foreach (var id in idsToAdd)
        {
            var analysisValue = new AnalysisValue { NutrientId = id, UnitSystemId = _unitSystem.Id };
            // The unit depends on the constraint type, so it is computed with the same default
            // that is stored in the row.
            var defaultConstraintType = BestmixFormulaNutrientValueType.OnProduct;
            var unit = AnalysisDisplayValueHelper.Unit(analysisValue, defaultConstraintType);

            _sharedState.SelectedNutrients.Add(new BatchProcessingRecipeNutrientCostConstraintRow
            {
                NutrientId = id,
                ConstraintTypeName = defaultConstraintType.Name,
                UnitDescription = unit.DescriptionOrNoDescription,
            });
        }

        // The chained assignment sets the page flag and the shared flag to true in one step.
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        return Task.CompletedTask;
    }

    #endregion

    #region Grid Context

    private void CreateNutrientCostConstraintsGridContext()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        // The column exists but is hidden by default.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, x => x.Nutrient.Sequence);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);

        // Matches each offered type's FilterCharacter against a list, so the type choices can
        // differ per row.
        var possibleConstraintTypesFilter = new NorrorelFilter<BestmixFormulaNutrientValueType>(x => x.FilterCharacter, NorrorelFilterOperator.InList);
        // Each row supplies its own allowed list through PossibleConstraintTypesFilterValue.
        // Picking a value calls ConstraintTypeChanged to keep the unit column in step.
        gridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, () => PossibleNutrientConstraintTypes, possibleConstraintTypesFilter, x => x.PossibleConstraintTypesFilterValue, true, ConstraintTypeChanged);

        gridContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.Create(o => RemoveNutrients(NutrientCostConstraintsGridContext?.SelectedItems), null, Key.Delete), () => true)
        };
        // Items are read from the shared list through a lambda, so rows added or removed later
        // show without rebuilding the context.
        gridContext.DynamicItems = () => _sharedState.SelectedNutrients;

        NutrientCostConstraintsGridContext = gridContext;
    }

    #endregion

    #region Grid events

    /// <summary>
    /// Keeps UnitDescription consistent with the newly chosen type, as the add path does for the
    /// default type.
    /// </summary>
    private Task ConstraintTypeChanged(BatchProcessingRecipeNutrientCostConstraintRow row, BestmixFormulaNutrientValueType constraintType)
    {
        // Update unit in grid row
        var analysisValue = new AnalysisValue { NutrientId = row.NutrientId, UnitSystemId = _unitSystem.Id };
        var unit = AnalysisDisplayValueHelper.Unit(analysisValue, constraintType);
        row.UnitDescription = unit.DescriptionOrNoDescription;

        // Set properties to refresh screen
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        return Task.CompletedTask;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Receives the grid's current selection, which is null when the grid context has not been
    /// built yet.
    /// </summary>
    private void RemoveNutrients(IList<BatchProcessingRecipeNutrientCostConstraintRow>? rowsToRemove)
    {
        if (rowsToRemove == null) return;
        // An empty selection returns without showing the confirmation dialog.
        if (!rowsToRemove.Any()) return;

        var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveNutrientsInBatchProcessing, BestmixToken.MsgBox_RemoveNutrientsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

        // The dialog returns a nullable bool, and only an explicit Yes removes rows.
        if (result == true)
        {
            _sharedState.SelectedNutrients.RemoveRange(rowsToRemove);
            // Clears the selection afterwards so the removed rows are not left selected.
            NutrientCostConstraintsGridContext?.SelectedItems.Clear();

            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }
    }

    #endregion
}
