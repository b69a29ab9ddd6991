/*
 * Drives a declaration comparison tab: a tree of label-definition rows for navigation, plus a
 * detail grid whose rows and grid context come from derived classes. Repopulating asks the server
 * for the tree rows of the source formula, then reselects the row stored in user settings. If no
 * stored row matches, it picks the first row that has a parent. Each new selection loads a
 * labeling component for the row and switches the details pane on or off. When the pane is
 * visible, it saves the current grid's settings and rebuilds the detail rows and grid context. The
 * selection is then written back to user settings. SelectInitialRow uses
 * ListIngredientNavigationContext, which only RebuildGrid creates, so RebuildGrid must run before
 * RepopulateRowsForGrid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public abstract class CompareRecipeDeclarationControlViewModelBase<TCompareRecipeRowCollection, TRow>
    : CompareRecipeTabViewModelBase<TCompareRecipeRowCollection, TRow>
    where TCompareRecipeRowCollection : NorrorelObservableCollection<TRow>
    where TRow : OverwritableObject
{
    protected readonly int _compositionDecimals;
    protected readonly WorkingDataSet _wds;
    protected readonly CompareRecipeSharedState _sharedState;
    
    /// <summary>
    /// Nothing in this class raises this above 0, so IsPriorityBandVisible stays false unless a
    /// derived class sets it.
    /// </summary>
    protected int _maxPriorityId = 0;
    protected const string PriorityColumnNameIdentifier = "Priority";
    protected NorrorelGridBand _priorityGridBand;

    public CompareRecipeDeclarationControlViewModelBase(CompareRecipeViewModelHelper viewModelHelper,
        CompareRecipeSharedState sharedState) : base(viewModelHelper)
    {
        var settingCompositionDecimals =
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // The setting is stored as JSON, so it is parsed as an int; when the key has no value the
        // composition precision defaults to 4 decimals.
        _compositionDecimals = settingCompositionDecimals == null
            ? 4
            : settingCompositionDecimals.FromJson<int>();

        _wds = new WorkingDataSet(ClientContext);
        _sharedState = sharedState;
    }
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;
    
    private NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> _listIngredientNavigationContext;

    public NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> ListIngredientNavigationContext
    {
        get => _listIngredientNavigationContext;
        set
        {
            if (Equals(_listIngredientNavigationContext, value)) return;
            _listIngredientNavigationContext = value;
            OnPropertyChanged(nameof(ListIngredientNavigationContext));
        }
    }

    private List<ListIngredientsSettingsLabelDefinitionTreeViewRow> _treeViewRows;

    public List<ListIngredientsSettingsLabelDefinitionTreeViewRow> TreeViewRows
    {
        get => _treeViewRows;
        set
        {
            if (Equals(_treeViewRows, value)) return;
            _treeViewRows = value;
            // NoDetailsToken is computed from TreeViewRows, so the view is told it changed too.
            OnPropertyChanged(nameof(NoDetailsToken));
            OnPropertyChanged(nameof(TreeViewRows));
        }
    }

    private ListIngredientsSettingsLabelDefinitionTreeViewRow _selectedTreeViewRow;

    public ListIngredientsSettingsLabelDefinitionTreeViewRow SelectedTreeViewRow
    {
        get => _selectedTreeViewRow;
        set
        {
            if (Equals(_selectedTreeViewRow, value)) return;
            _selectedTreeViewRow = value;
            OnPropertyChanged(nameof(SelectedTreeViewRow));
        }
    }
    
    private TCompareRecipeRowCollection _declarationRows;

    public TCompareRecipeRowCollection DeclarationRows
    {
        get => _declarationRows;
        set
        {
            if (Equals(_declarationRows, value)) return;
            _declarationRows = value;
            OnPropertyChanged(nameof(DeclarationRows));
        }
    }
    
    private LabelingComponentDto _selectedLabelingComponent;

    public LabelingComponentDto SelectedLabelingComponent
    {
        get => _selectedLabelingComponent;
        set
        {
            if (Equals(_selectedLabelingComponent, value)) return;
            _selectedLabelingComponent = value;
            OnPropertyChanged(nameof(SelectedLabelingComponent));
        }
    }
    
    /// <summary>
    /// A non-empty tree shows the hint to pick a component in the left pane; a null or empty tree
    /// gives the empty token.
    /// </summary>
    public NorrorelTranslateToken NoDetailsToken =>
        !TreeViewRows.IsNullOrEmpty() ? BestmixToken.Field_ProcisionClickInTheLeftPaneOnCompositionComponent : NorrorelTranslateToken.Empty;

    private bool _detailsVisible;

    public bool DetailsVisible
    {
        get => _detailsVisible;
        set
        {
            if (_detailsVisible == value) return;
            _detailsVisible = value;
            OnPropertyChanged(nameof(DetailsVisible));
        }
    }

    public bool IsValueVisible => Configuration.Settings.DeclarationValue;

    public bool IsTargetVisible => Configuration.Settings.DeclarationTarget;

    public bool IsMinimumVisible => Configuration.Settings.DeclarationMinimum;

    public bool IsMaximumVisible => Configuration.Settings.DeclarationMaximum;
    
    /// <summary>
    /// Both conditions are needed: the settings switch and at least one priority id above 0.
    /// </summary>
    public bool IsPriorityBandVisible => (_maxPriorityId > 0) && Configuration.Settings.DeclarationPriority;
    
    protected override void RebuildGrid()
    {
        CreateLabelDefinitionNavigationContext();
    }
    
    protected abstract void CreateDetailRows();

    protected override async Task RepopulateRowsForGrid()
    {
        await GetOrCreateTreeViewRows();

        await SelectInitialRow();
    }
    
    protected abstract NorrorelGridContext<TRow> CreateDeclarationDetailContext();
    
    private async Task GetOrCreateTreeViewRows()
    {
        var formula = _sharedState.SourceFormula;

        // A Recipe needs two calls and a Product needs one; any other formula type leaves
        // TreeViewRows as it was.
        if (formula is Recipe recipe)
        {
            // The recipe is sent as JSON without related data, with a new Recipe as the call
            // target; the result holds the master label definition rows used next.
            var recipeInitResult = (await ExecuteFunction(ApiFunction.RecipeInitializeDeclarationData, new Recipe(),
                new FunctionArgument()
                {
                    Json = recipe.ToJsonWithoutRelatedData(),
                    Bool = false
                })).Result.Json.FromJson<RecipeInitializeDeclarationDataResult>();

            var response = await ExecuteFunction(ApiFunction.RecipeGetDeclarationTreeViewRows, recipe,
                new FunctionArgument().WithJsonObject(recipeInitResult.ProductMasterLabelDefinitionRows
                    .Where(x => x.Use && x.IsActualRow)));

            TreeViewRows = response.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        }
        else if (_sharedState.SourceFormula is Product product)
        {
            var response = await ExecuteFunction(ApiFunction.ProductGetDeclarationTreeViewRows, product,
                new FunctionArgument().WithJsonObject(product.ListIngredientsSettings));

            TreeViewRows = response.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        }
    }
    
    private async Task SelectInitialRow()
    {
        var selectedPath = UserSettingsService.Data.GetValueForKey(UserSettingKey.CompareReport_DimensionDeclaration_TreeView.Name) ??
                           string.Empty;

        // The stored value is matched against each row's UserSettingValue, so the last selection
        // survives reloads.
        var row = TreeViewRows.FirstOrDefault(tvr => tvr.UserSettingValue == selectedPath);

        if (row == null)
        {
            // The fallback skips rows without a parent, i.e. the roots. If no row matches, row is
            // null and SelectedHierarchyItemChanged returns without doing anything.
            row = TreeViewRows.FirstOrDefault(x => x.ParentId != null);
        }

        ListIngredientNavigationContext.SelectedItem = row;
        // force is true so the details load even when the restored row has the same
        // UserSettingValue as the current selection.
        await SelectedHierarchyItemChanged(row, true);
    }

    private void CreateLabelDefinitionNavigationContext()
    {
        var ingredientContext = GridContextBuilder.CreateTreeContext<ListIngredientsSettingsLabelDefinitionTreeViewRow>(
            selectedItemChanged: null);
        // The lambda reads TreeViewRows each time it runs, so assigning a new list needs no new
        // context.
        ingredientContext.DynamicItems = () => TreeViewRows;
        ingredientContext.SelectedItemChanged = SelectedHierarchyItemChanged;
        ListIngredientNavigationContext = ingredientContext;
    }

    private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg)
    {
        await SelectedHierarchyItemChanged(arg, false);
    }
    
    protected async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg, bool force)
    {
        // When force is false, reselecting a row with the same UserSettingValue is ignored, which
        // avoids reloading the component and rebuilding the grid.
        if (arg == null) return;

        if (!force)
        {
            if (arg.UserSettingValue == SelectedTreeViewRow?.UserSettingValue) return;
        }

        SelectedTreeViewRow = arg;
        // GetOrCreateLabelingComponent sets DetailsVisible as a side effect, so the check below
        // reflects the newly selected row.
        SelectedLabelingComponent = await GetOrCreateLabelingComponent();

        if (DetailsVisible)
        {
            // The old grid's user settings are saved before its context is replaced; otherwise
            // column changes made in it would be lost.
            GridContext?.SaveUserSettings?.Invoke();
            // Detail rows are built first because the new grid context is created from them.
            CreateDetailRows();
            GridContext = CreateDeclarationDetailContext();
        }

        UserSettingsService.Data.SetValueForKey(UserSettingKey.CompareReport_DimensionDeclaration_TreeView.Name,
            arg.UserSettingValue, false);
    }
    
    private async Task<LabelingComponentDto> GetOrCreateLabelingComponent()
    {
        var labelingComponent = new LabelingComponentDto();
        // Three cases. A row with a LayoutComponentId shows details and fetches its component. A
        // root row hides details and returns an empty DTO. Any other row returns an empty DTO and
        // leaves DetailsVisible unchanged.
        if (SelectedTreeViewRow != null && SelectedTreeViewRow.LayoutComponentId.HasValue)
        {
            DetailsVisible = true;

            // The layout component id is sent as the int argument and the whole tree row as JSON.
            labelingComponent = (await ExecuteSharedFunction(SharedFunction.RecipeGetOrCreateLabelingSettingComponent,
                (Formula)_sharedState.SourceFormula, new FunctionArgument()
                    .WithInt(SelectedTreeViewRow.LayoutComponentId.Value).WithJsonObject(SelectedTreeViewRow))).Result
                .Json.FromJson<LabelingComponentDto>();
        
        }
        else if (SelectedTreeViewRow != null && !SelectedTreeViewRow.ParentId.HasValue)
        {
            DetailsVisible = false;
        }
        
        return labelingComponent;
    }

    protected LabelingComponentSettingsIngredientDetailsValue GetSelectedLayoutComponentRowFromBlob(Formula formula,
        ListIngredientsSettingsLabelDefinitionTreeViewRow selectedTreeViewRow)
    {
        // With no list-ingredient settings the result is null. Otherwise LabelDefinitionId,
        // DeclarationSetId and LayoutComponentId must all have values, or .Value throws
        // InvalidOperationException; AlternativeSetId may be null.
        if (formula.ListIngredientsSettings.Count > 0)
        {
            return formula.ListIngredientsSettings.GetLabelingComponentSettingsIngredientDetailsValue(
                selectedTreeViewRow.LabelDefinitionId.Value,
                selectedTreeViewRow.DeclarationSetId.Value,
                selectedTreeViewRow.AlternativeSetId,
                selectedTreeViewRow.LayoutComponentId.Value);
        }

        return null;
    }

    protected LabelingListOfIngredientsDetails GetDetailsSelectedRowFromBlob(Formula formula,
        ListIngredientsSettingsLabelDefinitionTreeViewRow selectedTreeViewRow)
    {
        var detailsSelectedRow = GetSelectedLayoutComponentRowFromBlob(formula, selectedTreeViewRow);

        // A null component row is passed through as a null Details result.
        if (detailsSelectedRow != null) return detailsSelectedRow.Details;

        return null;
    }
}
