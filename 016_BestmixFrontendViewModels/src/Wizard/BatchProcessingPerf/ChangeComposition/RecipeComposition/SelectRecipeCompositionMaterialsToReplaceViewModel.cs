/*
 * A wizard page view model that lets the user pick which composition materials of the selected
 * recipes get replaced in a batch change, and how. All of its working data lives in the shared
 * batch-processing state cast from the injected interface, which other wizard pages also read. The
 * constructor reads the composition decimals and the declaration default from user settings.
 * OnInitialized loads the weight units, clears the stored grid layout, decides whether the
 * quantity column is visible, builds the plus button and grid, and then passes the
 * replace-without-amount action to ActionChanged. OnActivated rebuilds rows and materials only
 * when the recipe selection has changed, and rebuilds the grid on every activation after the
 * first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Domain;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects;
using static Bestmix.Domain.ApiFunctions.ApiFunction;
using Norrorel.Framework.Notifications.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
{
    private readonly EntityLockHelper _entityLockHelper;
    private readonly SharedBatchProcessingFormulaComposition _sharedState;
    private readonly int _compositionDecimals;
    private readonly WorkingDataSet _wds;
    private readonly ApplicationSettings _appSettings;
    /// <summary>
    /// Recipe ids seen at the last activation that found a changed selection, compared by
    /// HasRecipeSelectionChanged. It starts empty, so the first activation counts as a change
    /// whenever any recipe is selected.
    /// </summary>
    private List<int> _selectedRecipeIds;
    private IEnumerable<int> _ingredientMaterialIds;
    private IEnumerable<int> _recipeMaterialIds;
    private IEnumerable<int> _productMasterMaterialIds;
    private IEnumerable<int> _productMaterialIds;
    private Dictionary<int, List<ListProduct>> _linkedProductsByProductMasterIdCache;
    private IList<ListUnit> _weightUnitList;
    private bool _isQuantityColumnVisible;
    /// <summary>
    /// True until the first OnActivated; that first activation keeps the grid built in
    /// OnInitialized instead of building another one.
    /// </summary>
    private bool firstTimeActivated = true;

    private NorrorelFilter<ListIngredient>? _ingredientFilter;

    private NorrorelFilter<ListIngredient>? IngredientFilter
    {
        get { return _ingredientFilter; }
        set
        {
            if (Equals(_ingredientFilter, value))
                return;

            _ingredientFilter = value;
            OnPropertyChanged();
        }
    }

    #region Private Properties
    
    private bool FirstTimeActivated
    {
        get { return firstTimeActivated; }
        set
        {
            if (firstTimeActivated == value)
                return;

            firstTimeActivated = value;
            OnPropertyChanged();
        }
    }

    protected readonly IFormulaChangeCompositionSharedState ReplaceCompositionSharedState;
    
    private NorrorelMenuItemCollection _compositionMaterialPlusButton;

    public NorrorelMenuItemCollection CompositionMaterialPlusButton
    {
        get { return _compositionMaterialPlusButton; }
        private set
        {
            if (Equals(_compositionMaterialPlusButton, value))
                return;

            _compositionMaterialPlusButton = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _compositionContext;

    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CompositionContext
    {
        get { return _compositionContext; }
        set
        {
            if (Equals(_compositionContext, value))
                return;

            _compositionContext = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext _mainCustomFieldViewContext;

    public INorrorelFormContext MainCustomFieldViewContext
    {
        get { return _mainCustomFieldViewContext; }
        set
        {
            if (Equals(_mainCustomFieldViewContext, value))
                return;

            _mainCustomFieldViewContext = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext _additionalCustomFieldViewContext;

    public INorrorelFormContext AdditionalCustomFieldViewContext
    {
        get { return _additionalCustomFieldViewContext; }
        set
        {
            if (Equals(_additionalCustomFieldViewContext, value))
                return;

            _additionalCustomFieldViewContext = value;
            OnPropertyChanged();
        }
    }

    private string _actionName;

    public string ActionName
    {
        get { return _actionName; }
        set
        {
            if (String.Equals(_actionName, value, StringComparison.Ordinal))
                return;

            _actionName = value;
            // The two visibility properties are computed from ActionName, so the grid is told they
            // changed too.
            OnPropertyChanged(nameof(AreCompositionColumnsVisible));
            OnPropertyChanged(nameof(AreNonPercentualColumnsVisible));
            OnPropertyChanged();
        }
    }

    private bool _replaceWithVersionColumnVisible;

    public bool ReplaceWithVersionColumnVisible
    {
        get { return _replaceWithVersionColumnVisible; }
        set
        {
            if (_replaceWithVersionColumnVisible == value)
                return;

            _replaceWithVersionColumnVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Returns the shared state's own list, so clearing it in RefreshPlusButton empties the
    /// customer ids held in the shared state.
    /// </summary>
    private List<int> PossibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;
    public bool AreCompositionColumnsVisible => BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(ActionName);
    /// <summary>
    /// Example: with ReplaceOnTopBatchWeightIsAdjusted the composition columns are shown but the
    /// non-percentual ones stay hidden, because the batch weight is adjusted instead.
    /// </summary>
    public bool AreNonPercentualColumnsVisible => AreCompositionColumnsVisible && ActionName != BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopBatchWeightIsAdjusted.Name;
    /// <summary>
    /// All on an empty selection yields true, so with no recipes selected the full action list is
    /// offered.
    /// </summary>
    public bool OnlyAbsoluteRecipeToBeProcessed => _sharedState.Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>()
        .All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name);
    /// <summary>
    /// True only if every row is an ingredient whose replacement is an ingredient or has not been
    /// chosen yet; an empty row list also gives true.
    /// </summary>
    public bool OnlyIngredientsAsMaterials => _sharedState.CompositionRows.
        All(x => x.IsIngredient && (x.ReplaceByTypeName == BestmixDomainType.Ingredient.Name || x.ReplaceByTypeName == null));
    /// <summary>
    /// Actions that adjust the total weight are offered only when every selected recipe is
    /// absolute.
    /// </summary>
    public List<BestmixBatchProcessingReplaceMaterialsActions> ActionList =>
        OnlyAbsoluteRecipeToBeProcessed ? BestmixBatchProcessingReplaceMaterialsActions.GetAll() : BestmixBatchProcessingReplaceMaterialsActions.GetAllWithoutTotalWeightIsAdjusted();

    private bool _replaceDeclaration;

    public bool ReplaceDeclaration
    {
        get { return _replaceDeclaration; }
        set
        {
            if (_replaceDeclaration == value)
                return;

            _replaceDeclaration = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each row kind allows only certain replacement types: ingredient by ingredient or recipe,
    /// recipe by recipe, product by product or recipe. A row with no replacement chosen (null)
    /// always passes. With no rows the result is true.
    /// </summary>
    public bool IsReplaceDeclarationActionEnabled =>
        _sharedState.CompositionRows.Where(x => x.IsIngredient)
            .All(x => x.ReplaceByTypeName == BestmixDomainType.Ingredient.Name || x.ReplaceByTypeName == BestmixDomainType.Recipe.Name || x.ReplaceByTypeName == null)
        && _sharedState.CompositionRows.Where(x => x.IsRecipe)
            .All(x => x.ReplaceByTypeName == BestmixDomainType.Recipe.Name || x.ReplaceByTypeName == null)
        && _sharedState.CompositionRows.Where(x => x.IsProduct)
            .All(x => x.ReplaceByTypeName == BestmixDomainType.Product.Name || x.ReplaceByTypeName == BestmixDomainType.Recipe.Name || x.ReplaceByTypeName == null);

    private bool _replaceToNewVersion;

    public bool ReplaceToNewVersion
    {
        get { return _replaceToNewVersion; }
        set
        {
            if (_replaceToNewVersion == value)
                return;

            _replaceToNewVersion = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Settings;
    #endregion

    #region Constructor

    public SelectRecipeCompositionMaterialsToReplaceViewModel(IFormulaChangeCompositionSharedState sharedState, EntityLockHelper entityLockHelper)
    {
        ArgumentNullException.ThrowIfNull(sharedState, nameof(sharedState));

        // The cast throws InvalidCastException if a different implementation of the interface is
        // passed in.
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        _wds = new WorkingDataSet(ClientContext);
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _entityLockHelper = entityLockHelper;
        _selectedRecipeIds = new List<int>();
        var compositionDecimalsString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // Falls back to 4 decimals when the user has never stored this setting; otherwise the
        // stored JSON is read as an int.
        _compositionDecimals = compositionDecimalsString == null ? 4 : compositionDecimalsString.FromJson<int>();
        if (IsReplaceDeclarationActionEnabled
            && Permissions.HasFeature(BestmixFeature.UseDeclaration))
        {
            // The stored default is applied only when the declaration can be replaced and the
            // feature is licensed; a missing value gives false. Both the property and the shared
            // state are set, so they start in step.
            ReplaceDeclaration = _sharedState.ReplaceDeclaration = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_BatchProcessingReplaceDeclaration.Name).FromJson<bool?>() ?? false;
        }

        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Materials);
    }
    #endregion

    #region ViewModelBase Overrides
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Only units whose subtype is the weight unit type are loaded.
        _weightUnitList = await ApiClient.GetListObjects<ListUnit>(ApiFilter.ForField(nameof(ListUnit.DomainSubTypeName), BestmixUnitType.WeightUnit.Name));
        // Clears the saved layout before the grid context is created, so the grid opens with its
        // default settings.
        ResetCompositionGridUserSettings();
        await CheckIfQuantityColumnShouldBeVisible();
        var plusButton = CreatePlusButton();
        // Wraps the button in an empty collection when CreatePlusButton returns null, so the bound
        // menu is never null.
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection() { plusButton };
        CompositionContext = await CreateReplaceMaterialsGridContext();
        await ActionChanged(BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount.Name);
    }

    public override async Task OnActivated()
    {
        // A new recipe selection invalidates the rows and possible materials built for the old
        // one. They are cleared and recomputed, and the plus button is rebuilt from the new
        // materials.
        if (HasRecipeSelectionChanged())
        {
            _selectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
            _sharedState.CompositionRows.Clear();
            _sharedState.MaterialTypedIds.Clear();
            await GetPossibleMaterialTypedIds();
            RefreshPlusButton();
        }
        CreateMainCustomFieldViewContext();
        CreateAdditionalCustomFieldViewContext();
        if (FirstTimeActivated)
        {
            FirstTimeActivated = false;
        }
        else
        {
            // The quantity check calls the server, so it is repeated only when this page or the
            // shared state reports changes.
            if (HasPendingChanges || _sharedState.HasPendingChanges)
                await CheckIfQuantityColumnShouldBeVisible();
            CompositionContext = await CreateReplaceMaterialsGridContext();
        }
        // Both flags are reset only after the grid has been rebuilt, so the next activation will
        // not redo that work.
        _sharedState.HasPendingChanges = HasPendingChanges = false;
        // Pushes the current declaration choice into the shared state on every activation, so
        // later pages see what the user picked.
        _sharedState.ReplaceDeclaration = ReplaceDeclaration;
    }
    #endregion

    #region Private Methods

    private async Task CheckIfQuantityColumnShouldBeVisible()
    {
        // The quantity column can appear only when every recipe in the main collection is absolute
        // and the user has the product specification permission. In every other case it is hidden
        // without calling the server.
        if (_sharedState.Configuration.GetEntityIdCollection(ConfigurationObjectIndex.Main).ListObjects.Cast<ListRecipe>()
                .All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name)
            && ClientContext.Permissions.IsProductSpecification())
        {
            var recipeIds = _sharedState.Configuration.GetEntityIdCollection(ConfigurationObjectIndex.Main).EntityIds.ToList();
            // The server function returns a flag for each recipe id. Example: {5: false, 8: true}
            // makes the column visible, because any single true is enough. An empty dictionary
            // leaves it hidden.
            var quantityVisibleByRecipeId = (await ExecuteFunction(GetQuantityVisibleByRecipeId, new Configuration(), new FunctionArgument().WithIntList(recipeIds))).Result.Json.FromJson<Dictionary<int, bool>>();
            _isQuantityColumnVisible = quantityVisibleByRecipeId.Any(x => x.Value);
        }
        else
        {
            _isQuantityColumnVisible = false;
        }
    }

    private void ResetCompositionGridUserSettings()
    {
        var userSettingsKey = UserSettingKey.BatchProcessingRecipeCompositionReplaceMaterialGrid.Name;
        // Stores an empty string under the grid's layout key, replacing whatever layout was saved
        // before.
        UserSettingsService.Controls.SetValueForKey(userSettingsKey, string.Empty, true);
    }

    private void RefreshPlusButton()
    {
        // Clears the cached customer ids before building the button, so it is not built from ids
        // left over from the previous selection.
        PossibleCustomerIds.Clear();
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
    }

    private bool HasRecipeSelectionChanged()
    {
        var selectedRecipesFromState = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
        // Comparing counts catches additions and removals, and Except catches swapped ids.
        // Example: stored [1,2] and current [2,3] have equal counts, but Except yields 3, so the
        // selection counts as changed. The order of ids does not matter.
        return selectedRecipesFromState.Count != _selectedRecipeIds.Count ||
               selectedRecipesFromState.Except(_selectedRecipeIds).Any();
    }
    #endregion
}
