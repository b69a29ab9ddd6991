/*
 * Drives a batch-processing wizard page where the user builds the list of materials (ingredients,
 * recipes and active products) whose composition constraints will be changed across the recipes
 * selected on an earlier page. On initialization it reads the change target (composition or
 * consolidated composition) and asks the server which materials the selected recipes can offer. It
 * then builds a plus-button with search flyouts and a grid whose rows live in the shared wizard
 * state. Selections from the flyouts become composition rows and typed ids in that state, and the
 * grid context menu removes them again. On reactivation and on evaluation it compares the current
 * recipe selection with a snapshot and clears the collected materials when the selection differs.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Every material list the user builds here is kept in the shared state object, so later wizard
/// pages read the same rows, typed ids and product-master map.
/// </summary>
public class SelectCompositionMaterialsToChangeViewModel : WizardPageViewModelBase
{
    #region Fields

    /// <summary>
    /// Held as the concrete type: the constructor casts the interface argument, so any other
    /// implementation throws InvalidCastException there.
    /// </summary>
    private readonly RecipeChangeCompositionSharedState _sharedState;
    /// <summary>
    /// Only used when recipes are added and locked recipes are not allowed; in that case it must
    /// have been supplied.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;

    /// <summary>
    /// User-setting key that remembers the last change-constraints target, read in OnInitialized
    /// and written when the option changes.
    /// </summary>
    private readonly NorrorelUserSettingKey _changeConstraintsForOptionKey;
    private readonly bool _getPossibleMaterialsFromRecipes;
    /// <summary>
    /// True exactly when a processing manager was passed, because the target form switches
    /// finishers through it.
    /// </summary>
    private readonly bool _showChangeConstraintsForForm;
    private readonly bool _showIngredientForConstraintForm;
    private readonly bool _applyEnzymeFilter;
    private readonly bool _allowLockedRecipes;
    private readonly bool _getMaterialsFromRecipesComposition;

    /// <summary>
    /// Typed ids returned by the server for the selected recipes; the three id sequences below are
    /// split out of it by domain type.
    /// </summary>
    private HashSet<NorrorelTypedId> _selectableMaterialTypedIds;
    /// <summary>
    /// These three are deferred LINQ queries over the set from the latest server response, or null
    /// when the response has no set. They restrict the flyouts only when
    /// _getPossibleMaterialsFromRecipes is true.
    /// </summary>
    private IEnumerable<int> _ingredientMaterialIds;
    private IEnumerable<int> _recipeMaterialIds;
    private IEnumerable<int> _productMaterialIds;
    /// <summary>
    /// Starts false, so the first call to GetPossibleMaterialTypedIds always queries the server.
    /// </summary>
    private bool _isSelectedRecipesIdsNotChanged;
    /// <summary>
    /// Lets OnActivated skip its refresh the first time, since OnInitialized has just built
    /// everything.
    /// </summary>
    private bool _isFirstActivation;

    #endregion Fields

    #region Constructor

    /// <summary>
    /// The boolean switches pick which parts of the page exist: the target form (via
    /// processingManager), the constraint-ingredient form, enzyme filtering, lock checks, and
    /// whether the server limits the offered materials.
    /// </summary>
    public SelectCompositionMaterialsToChangeViewModel(ConfigurationObjectIndex objectIndex,
        IFormulaChangeCompositionSharedState sharedState,
        EntityLockHelper entityLockHelper = null,
        bool getPossibleMaterialsFromRecipes = true,
        bool showIngredientForConstraintForm = true,
        bool applyEnzymeFilter = true,
        bool allowLockedRecipes = false,
        bool getMaterialsFromRecipesComposition = true,
        ChangeConstraintsProcessingPageManager processingManager = null)
    {
        ArgumentNullException.ThrowIfNull(sharedState, nameof(sharedState));

        ObjectIndex = objectIndex;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Materials);

        // The selection view model receives this page, so it is created before the remaining
        // fields are set.
        SelectionViewModel = new SelectCompositionMaterialsToChangeSelectionViewModel(this);
        ProcessingManager = processingManager;
        _sharedState = (RecipeChangeCompositionSharedState)sharedState;
        _entityLockHelper = entityLockHelper;
        _selectableMaterialTypedIds = new HashSet<NorrorelTypedId>();

        _getPossibleMaterialsFromRecipes = getPossibleMaterialsFromRecipes;
        _showChangeConstraintsForForm = processingManager != null;
        _showIngredientForConstraintForm = showIngredientForConstraintForm;
        _applyEnzymeFilter = applyEnzymeFilter;
        _allowLockedRecipes = allowLockedRecipes;
        _getMaterialsFromRecipesComposition = getMaterialsFromRecipesComposition;

        _selectedRecipeIds = new List<int>();
        _changeConstraintsForOptionKey = UserSettingKey.BatchProcessingRecipeCompositionChangeConstraintsForOption;
        _isFirstActivation = true;
    }

    #endregion Constructor

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Composition;

    /// <summary>
    /// The target can only be changed while no composition rows exist; a null row collection also
    /// yields false because null never equals 0.
    /// </summary>
    public bool IsChangeConstraintsForOptionEnabled => _sharedState?.CompositionRows?.Count == 0;

    public MaterialsToChangeToggleView SelectionView
    {
        get
        {
            // Reflects the server's IsConsolidatedCompositionBlocked flag set in
            // GetPossibleMaterialTypedIds.
            if (!IsConsolidatedCompositionEnabled)
                return MaterialsToChangeToggleView.BlockedView;

            return MaterialsToChangeToggleView.MaterialsView;
        }
    }

    public ConfigurationObjectIndex ObjectIndex { get; }
    /// <summary>
    /// Reads through to the shared state, so clearing or replacing it affects every page that uses
    /// that list.
    /// </summary>
    private List<int> _possibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;

    /// <summary>
    /// Snapshot of the recipe ids taken at initialization and refreshed on every comparison;
    /// IsSelectedRecipesIdsNotChanged compares the live selection against it.
    /// </summary>
    private List<int> _selectedRecipeIds
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(_selectedRecipeIds));
        }
    }

    public NorrorelMenuItemCollection CompositionMaterialPlusButton
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CompositionMaterialPlusButton));
        }
    }

    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CompositionContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CompositionContext));
        }
    }

    public NorrorelFormContext<RecipeChangeCompositionSharedState> ChangeConstraintsForFormContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ChangeConstraintsForFormContext));
        }
    }

    public NorrorelFormContext<RecipeChangeCompositionSharedState> IngredientForConstraintFormContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngredientForConstraintFormContext));
        }
    }

    public SelectCompositionMaterialsToChangeSelectionViewModel SelectionViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SelectionViewModel));
        }
    }

    public ChangeConstraintsProcessingPageManager ProcessingManager
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProcessingManager));
        }
    }

    /// <summary>
    /// Defaults to true; its setter also raises SelectionView because that property is derived from
    /// this one.
    /// </summary>
    public bool IsConsolidatedCompositionEnabled
    {
        get;
        set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(SelectionView));
            OnPropertyChanged(nameof(IsConsolidatedCompositionEnabled));
        }
    } = true;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Order matters here: ChangeConstraintsFor must be set first because the server query, the
    /// plus-button flyouts and the grid columns all depend on the chosen target.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        if (_showChangeConstraintsForForm)
        {
            // A saved user choice wins; without one the composition target is used.
            _sharedState.ChangeConstraintsFor = UserSettingsService.Data.GetValueForKey(_changeConstraintsForOptionKey.Name) ??
                                                BestmixChangeConstraintsForOption.Composition.Name;

            ChangeConstraintsForFormContext = CreateChangeConstraintsForFormContext();
            // Activates the finisher for the restored target so the wizard's last steps match it
            // from the start.
            await ProcessingManager.SwitchActiveFinisher(_sharedState.ChangeConstraintsFor, Wizard);
        }
        else
        {
            // Without a processing manager the target is fixed to composition.
            _sharedState.ChangeConstraintsFor = BestmixChangeConstraintsForOption.Composition.Name;
        }

        if (_getPossibleMaterialsFromRecipes)
        {
            List<int> recipeIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.ToList();

            await GetPossibleMaterialTypedIds(recipeIds, false);
        }

        // Baseline for later change detection; taken after the server query so the first
        // comparison starts from the ids that were queried.
        _selectedRecipeIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.ToList();

        if (_showIngredientForConstraintForm)
        {
            await CreateIngredientForConstraintFormContext();
        }

        NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
        // A null button (no permitted flyouts) becomes an empty collection so the view always gets
        // a collection.
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };

        CompositionContext = CreateCompositionGridContext();
    }

    private async Task GetPossibleMaterialTypedIds(List<int> recipeIds, bool forceReload)
    {
        // The non-short-circuit | still reads both flags; the server call is skipped only when the
        // recipe selection is unchanged and no reload is forced. The flag is refreshed only by
        // IsSelectedRecipesIdsNotChanged, which runs from EvaluatePage and on reactivation.
        if (!_isSelectedRecipesIdsNotChanged | forceReload)
        {
            // The source depends on the current target and on _getMaterialsFromRecipesComposition,
            // which is why a target change must reload.
            RecipeTypedIdsSource recipeTypedIdSource = RecipeTypedIdsSourceExtensions.DetermineTypedIdSource(_sharedState.ChangeConstraintsFor, _getMaterialsFromRecipesComposition);
            DetermineMaterialTypedIdsFromRecipesArg argument = new(recipeIds, recipeTypedIdSource);
            // The function is executed against a new empty Configuration; the recipe ids travel
            // only in the argument.
            FunctionResponse executeFunctionResult = await ExecuteFunction(ApiFunction.DetermineMaterialTypedIdsFromRecipes,
                new Configuration(), argument);
            DetermineMaterialTypedIdsFromRecipesResponse response = executeFunctionResult.Result.Json.FromJson<DetermineMaterialTypedIdsFromRecipesResponse>();

            IsConsolidatedCompositionEnabled = !response.IsConsolidatedCompositionBlocked;
            _selectableMaterialTypedIds = response.MaterialTypedIds;
            // Splitting by domain type gives each flyout its own id whitelist, e.g. Ingredient:3,
            // Recipe:8 and ProductMaster:12 yield [3], [8] and [12].
            _ingredientMaterialIds = _selectableMaterialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                .Select(x => x.Id);
            _recipeMaterialIds = _selectableMaterialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id);
            _productMaterialIds = _selectableMaterialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                .Select(x => x.Id);
        }
    }

    /// <summary>
    /// Sets _isSelectedRecipesIdsNotChanged and then moves the snapshot to the current ids, so each
    /// call compares against the previous call.
    /// </summary>
    private void IsSelectedRecipesIdsNotChanged()
    {
        NorrorelObservableCollection<int> idsReturnedInTo7Wizard = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds;

        // Same count and no id missing from the snapshot counts as unchanged, so order is ignored:
        // a snapshot [1,2] against current [2,1] gives true, while [1,2] against [1,3] gives
        // false.
        _isSelectedRecipesIdsNotChanged = idsReturnedInTo7Wizard.Count == _selectedRecipeIds.Count &&
                                          !idsReturnedInTo7Wizard.Except(_selectedRecipeIds).Any();

        _selectedRecipeIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.ToList();
    }


    /// <summary>
    /// Columns depend on the target at build time, so this is rebuilt whenever the target changes.
    /// </summary>
    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CreateCompositionGridContext()
    {
        NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> context = new();
        ApplicationSettings applicationSettings = new(ApplicationServices.ClientContext);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

        // Site and version columns only appear for the composition target.
        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        }

        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
        }

        // The status column is added only when statuses are used, and then hidden by default.
        if ((applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses))
        {
            context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // The grid pulls rows from shared state on each read, so adds and removals show up without
        // rebuilding the context.
        context.DynamicItems = () => _sharedState.CompositionRows;
        // The remove command acts on the grid's current selection and is also bound to the Delete
        // key.
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                CommandBuilder.Create(o => RemoveMaterials(CompositionContext?.SelectedItems), null, System.Windows.Input.Key.Delete), () => true)
        };
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_BatchProssingCompositionGrid);

        return context;
    }

    private NorrorelFormContext<RecipeChangeCompositionSharedState> CreateChangeConstraintsForFormContext()
    {
        NorrorelFormContext<RecipeChangeCompositionSharedState> context = new();

        // The lookup writes ChangeConstraintsFor on the shared state and calls
        // ChangeConstraintsForOptionChanged; it is disabled as soon as composition rows exist.
        context.AddFieldEnumLookup(BestmixToken.Field_ChangeConstraintsFor,
                x => x.ChangeConstraintsFor,
                BestmixChangeConstraintsForOption.GetAll(),
                ChangeConstraintsForOptionChanged,
                DisplayWidth.W300)
            .WithDynamicIsEnabled(() => IsChangeConstraintsForOptionEnabled);
        context.Entity = _sharedState;
        return context;
    }

    /// <summary>
    /// Persists the new target, switches the finisher, reloads the possible materials and rebuilds
    /// the plus button and grid, since all of them depend on the target.
    /// </summary>
    private async Task ChangeConstraintsForOptionChanged(string arg)
    {
        _sharedState.ChangeConstraintsFor = arg;
        // The saved value is what OnInitialized restores on the next visit.
        UserSettingsService.Data.SetValueForKey(_changeConstraintsForOptionKey.Name, arg, false);

        await ProcessingManager.SwitchActiveFinisher(arg, Wizard);

        if (_getPossibleMaterialsFromRecipes)
        {
            List<int> recipeIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.ToList();

            // The possible materials depend on the target through DetermineTypedIdSource. This
            // call forces a reload, so the list always matches the chosen target.
            await GetPossibleMaterialTypedIds(recipeIds, true);
        }

        NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };

        CompositionContext = CreateCompositionGridContext();
    }

    /// <summary>
    /// Builds the lookup for choosing an ingredient whose constraints are used; the offered list is
    /// narrowed by the filters below.
    /// </summary>
    private async Task CreateIngredientForConstraintFormContext()
    {
        NorrorelFormContext<RecipeChangeCompositionSharedState> context = new();

        IList<ListIngredient> allIngredients = await ApiClient.GetListObjects<ListIngredient>();
        // Only readable ingredients pass, and only those with no enzyme type or the phytase enzyme
        // type.
        List<INorrorelFilter> ingredientFilters = new()
        {
            new NorrorelFilter<ListIngredient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true),
            new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OrElse,
                new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.NullOrEmpty),
                new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName,
                    NorrorelFilterOperator.Equal,
                    BestmixEnzymeType.Phytase.Name))
        };

        // The working-data-set customer filter and the site filters are appended, and every entry
        // is then combined with AND.
        FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), ingredientFilters);
        ingredientFilters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());
        NorrorelFilter<ListIngredient> searchFilter = new(NorrorelBooleanOperator.AndAlso, ingredientFilters.ToArray());

        context.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UseConstraintsOfIngredient, x => x.UseConstraintsOfIngredient,
                allIngredients, searchFilter,
                null, SetUseContraintsOfIngredient)
            .WithDisplayWidth(DisplayWidth.W600);
        context.Entity = _sharedState;

        IngredientForConstraintFormContext = context;
    }

    /// <summary>
    /// Stores both the id and the list object on shared state, and passing null clears the choice.
    /// </summary>
    private async Task SetUseContraintsOfIngredient(ListIngredient ingredient)
    {
        _sharedState.UseConstraintsOfIngredientId = ingredient?.Id;
        _sharedState.UseConstraintsOfIngredient = ingredient;
        // Marks both the page and the shared state dirty so OnActivated and EvaluatePage see the
        // change.
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        await Task.CompletedTask;
    }

    /// <summary>
    /// Puts the row's image as an icon next to the code; rows without an image get an empty
    /// decoration.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        NorrorelGridCellDecoration decoration = new();
        BatchProcessingChangeCompositionMaterialRow currentRow = compositionRow.CurrentRow;

        if (currentRow.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(currentRow.Image));
        }

        return decoration;
    }

    /// <summary>
    /// Removes the selected rows after the user confirms with OK; Cancel or a closed dialog leaves
    /// everything as it was.
    /// </summary>
    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        if (selection.Any())
        {
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                    BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.OkCancel).GetValueOrDefault())
            {
                // Consolidated rows are matched by material typed id, so every consolidated row
                // for a removed material goes too.
                List<BatchProcessingChangeConsolidatedCompositionMaterialRow> consolidatedCompositionRowsToRemove = _sharedState.ConsolidatedCompositionRows
                    .Where(x => selection.Any(s => s.MaterialTypedId == x.MaterialTypedId)).ToList();
                _sharedState.ConsolidatedCompositionRows.RemoveRange(consolidatedCompositionRowsToRemove);

                // Typed ids are removed before the rows and before the grid selection is cleared,
                // because the selection passed in is the grid's SelectedItems collection.
                RemoveFromMaterialTypedIds(selection);
                _sharedState.CompositionRows.RemoveRange(selection);
                CompositionContext?.SelectedItems.Clear();

                _sharedState.HasPendingChanges = HasPendingChanges = true;

                // Removing the last row re-enables the target option, so its enabled state is
                // refreshed.
                NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
            }
        }
    }

    /// <summary>
    /// Mirrors how PlusButtonEntitiesSelected stored ids: product rows were recorded by their
    /// product master's typed id and in the active-product map, so both are removed through the
    /// product's ProductMasterId and MaterialId.
    /// </summary>
    private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        foreach (BatchProcessingChangeCompositionMaterialRow selected in selection)
        {
            if (selected.MaterialType != BestmixDomainType.Product)
            {
                _sharedState.MaterialTypedIds.Remove(selected.MaterialTypedId);
            }
            else
            {
                _sharedState.MaterialTypedIds.Remove(NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name,
                    ((ListProduct)selected.Material).ProductMasterId));

                _sharedState.ProductMasterIdByActiveProductId.Remove(selected.MaterialId);
            }
        }
    }

    /// <summary>
    /// Returns null when permissions and target leave no flyout, and callers turn that into an
    /// empty menu.
    /// </summary>
    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        ISelectModelsFromSearchableFlyoutViewModel[] searchableMaterialsFlyouts = CreateSearchableMaterialsFlyoutViewModels();

        if (searchableMaterialsFlyouts.Length == 0)
        {
            return null;
        }

        // The label names active products only when the products feature is on, matching whether
        // the product-master flyout can exist.
        NorrorelMenuFlyoutButton flyoutButton = NorrorelPlusButtonBuilder.Create(
            Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                : BestmixToken.UiLabel_Add_Ingredient_Recipe, searchableMaterialsFlyouts);

        // Evaluated on each access, so the button follows later changes to
        // IsConsolidatedCompositionEnabled.
        flyoutButton.HasAccess = () => IsConsolidatedCompositionEnabled;

        return flyoutButton;
    }

    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        // Must run before the flyouts are built, because GetListFilter reads the customer ids it
        // sets.
        DeterminePossibleCustomerIds();

        List<ISelectModelsFromSearchableFlyoutViewModel> flyoutViewModels = new()
        {
            CreateSelectIngredientsViewModel()
        };

        // Recipes and product masters can only be added for the composition target; other targets
        // offer ingredients only.
        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            flyoutViewModels.Add(CreateSelectRecipesViewModel());
            flyoutViewModels.Add(CreateSelectProductMastersFromFlyoutViewModel());
        }

        // Flyouts the user lacks permission for come back as null and are dropped here.
        return flyoutViewModels.Where(x => x != null).ToArray();
    }

    /// <summary>
    /// Collects the distinct customer ids of the selected recipes and always adds -1, e.g. recipes
    /// with customers 5, 5 and 7 give [5, 7, -1]. Each list object must implement IHasCustomerId or
    /// the cast throws.
    /// </summary>
    private void DeterminePossibleCustomerIds()
    {
        _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).ListObjects
            .Select(x => ((IHasCustomerId)x).CustomerId).Distinct().ToList();

        if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
        {
            _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
        }
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient))
        {
            return null;
        }

        ISelectModelsFromSearchableFlyoutViewModel selectIngredientsViewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>(null, null, null, false);
        // The filter is built from the current _ingredientMaterialIds, so a reload only takes
        // effect once the flyouts are recreated.
        selectIngredientsViewModel.Filter = GetEntityFilter();
        selectIngredientsViewModel.ActOnAsyncNotification = true;

        selectIngredientsViewModel.EntitiesSelected += async (_, args) =>
        {
            await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
        };

        return selectIngredientsViewModel;
    }

    /// <summary>
    /// Combines the customer and allowed-id filter with the optional enzyme filter (no enzyme type
    /// or phytase) and then with the site filters, all joined by AND.
    /// </summary>
    private INorrorelFilter GetEntityFilter()
    {
        NorrorelFilter<ListIngredient> exactMaterialsOnlyFilter = GetListFilter<ListIngredient>(_ingredientMaterialIds);

        if (_applyEnzymeFilter)
        {
            NorrorelFilter<ListIngredient> enzyme = new(x => x.EnzymeTypeName, NorrorelFilterOperator.NullOrEmpty);
            NorrorelFilter<ListIngredient> phytase = new(x => x.EnzymeTypeName, NorrorelFilterOperator.Equal,
                BestmixEnzymeType.Phytase.Name);

            NorrorelFilter<ListIngredient> enzymeFilter = new(NorrorelBooleanOperator.OrElse, enzyme, phytase);
            exactMaterialsOnlyFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AndAlso, exactMaterialsOnlyFilter, enzymeFilter);
        }

        exactMaterialsOnlyFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AndAlso,
            exactMaterialsOnlyFilter, FilterHelper.GetIngredientSiteFilters<ListIngredient>());

        return exactMaterialsOnlyFilter;
    }

    /// <summary>
    /// Keeps entities whose customer id is in the possible list; when the server limits materials,
    /// the id must also be in materialIds, otherwise an empty filter is used for that half.
    /// </summary>
    private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds) where T : IListObject, IHasCustomerId
    {
        NorrorelFilter<T> customerFilter = new(x => x.CustomerId, _possibleCustomerIds);
        NorrorelFilter<T> exactMaterialsOnlyFilter = _getPossibleMaterialsFromRecipes ? new NorrorelFilter<T>(x => x.Id, materialIds) : new NorrorelFilter<T>();

        return new NorrorelFilter<T>(NorrorelBooleanOperator.AndAlso, customerFilter, exactMaterialsOnlyFilter);
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectRecipesViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe))
        {
            return null;
        }

        // Recipes are loaded lazily through GetListRecipe when the flyout needs them.
        ISelectModelsFromSearchableFlyoutViewModel selectRecipesViewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetListRecipe());

        NorrorelFilter<ListRecipe> recipeFilter = GetListFilter<ListRecipe>(_recipeMaterialIds);
        selectRecipesViewModel.Filter = recipeFilter;

        selectRecipesViewModel.EntitiesSelected += async (_, args) =>
        {
            await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);
        };

        return selectRecipesViewModel;
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductMastersFromFlyoutViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct))
        {
            return null;
        }

        // Without the products feature no product flyout is offered even with the permission.
        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            ISelectModelsFromSearchableFlyoutViewModel selectProductVariantsViewModel =
                SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(async () => await GetListProductMaster(),
                    BestmixDomainType.ActiveProduct.Image,
                    BestmixDomainType.ActiveProduct.TranslateToken);

            selectProductVariantsViewModel.Filter = GetListFilter<ListProductMaster>(_productMaterialIds);

            selectProductVariantsViewModel.EntitiesSelected += async (_, args) =>
            {
                await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
            };

            return selectProductVariantsViewModel;
        }

        return null;
    }

    /// <summary>
    /// Leaves out recipes that are already in the first object selection, so a recipe being
    /// processed cannot be added to its own batch.
    /// </summary>
    private async Task<List<ListRecipe>> GetListRecipe()
    {
        IList<ListRecipe> allListRecipe = await ApiClient.GetListObjects<ListRecipe>();
        HashSet<int> mainRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToHashSet();

        // Sorting on CustomerId != -1 descending puts entries with any customer other than -1
        // first, then orders by site description and code.
        return allListRecipe.Where(x => !mainRecipeIds.Contains(x.Id))
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// Same ordering as GetListRecipe, but nothing is excluded.
    /// </summary>
    private async Task<List<ListProductMaster>> GetListProductMaster()
    {
        IList<ListProductMaster> allListRecipe = await ApiClient.GetListObjects<ListProductMaster>();

        return allListRecipe.OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// Handles a flyout selection: it checks locks for recipes, expands product masters to active
    /// products, then records the typed ids and rows, plus consolidated rows when that target is
    /// active.
    /// </summary>
    private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
        List<int> materialIds = args.Entities.Select(x => x.Id).ToList();

        if (materialType.Name == BestmixDomainType.Recipe.Name && !_allowLockedRecipes)
        {
            List<NorrorelTypedId> typedIdsToCheckForLocks = args.Entities.Select(x => x.GetTypedId()).ToList();

            await _entityLockHelper.HydrateRecipeDimensionsToLockForBatch(typedIdsToCheckForLocks);

            // If the lock dialog cancels the action, nothing from this selection is added.
            if (await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.BatchProcessing, typedIdsToCheckForLocks,
                    this, true) == LockResult.CancelCurrentAction)
            {
                return;
            }
        }

        // Product masters are turned into their active products by the server; if none come back
        // the selection is dropped entirely.
        if (materialType.Name == BestmixDomainType.ProductMaster.Name)
        {
            FunctionArgument argument = new FunctionArgument().WithIntList(materialIds);
            FunctionResponse executeFunctionResult = await ExecuteFunction(ApiFunction.GetActiveProductsToAddToComposition,
                new Product(), argument);

            List<ActiveProductIdWithMasterId> products = executeFunctionResult.Result.Json.FromJson<List<ActiveProductIdWithMasterId>>();

            if (products.IsNullOrEmpty())
            {
                return;
            }

            // Remembers each active product's master, e.g. active product 101 of master 10 stores
            // map[101] = 10, and the rows then use Product:101.
            products.ForEach(x => _sharedState.ProductMasterIdByActiveProductId[x.ActiveProductId] = x.ProductMasterId);
            materialIds = products.Select(x => x.ActiveProductId).ToList();
            materialType = BestmixDomainType.Product;
        }

        // Typed ids use the picked entities' own ids, so a product selection is recorded as
        // ProductMaster:10 while the rows hold the active product ids.
        AddMaterialsToMaterialTypedIds(args.Entities.Select(x => x.Id).ToList(),
            materialType.Name == BestmixDomainType.Product.Name ? BestmixDomainType.ProductMaster.Name : materialType.Name);
        AddMaterialsToCompositionRows(materialIds, materialType.Name);

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            AddMaterialToConsolidatedCompositionRows(materialIds, materialType.Name);
        }

        NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
    }

    /// <summary>
    /// Adds each typed id once; ids already present are skipped.
    /// </summary>
    private void AddMaterialsToMaterialTypedIds(List<int> materialIds, string materialTypeName)
    {
        foreach (int materialId in materialIds)
        {
            NorrorelTypedId materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);

            if (!_sharedState.MaterialTypedIds.Any(x => x == materialTypedId))
            {
                _sharedState.MaterialTypedIds.Add(materialTypedId);
            }
        }
    }

    /// <summary>
    /// Adds one consolidated row per material not yet present; the pending flag is set even when
    /// every id was already there.
    /// </summary>
    private void AddMaterialToConsolidatedCompositionRows(List<int> materialIds, string materialTypeName)
    {
        foreach (int materialId in materialIds)
        {
            NorrorelTypedId materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);

            if (!_sharedState.ConsolidatedCompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
            {
                _sharedState.ConsolidatedCompositionRows.Add(new BatchProcessingChangeConsolidatedCompositionMaterialRow
                {
                    MaterialId = materialId,
                    MaterialTypeName = materialTypeName
                });
            }
        }

        _sharedState.HasPendingChanges = HasPendingChanges = true;
    }

    /// <summary>
    /// Same duplicate rule as the consolidated rows, matching on the typed id built from the type
    /// name and id.
    /// </summary>
    private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
    {
        foreach (int materialId in materialIds)
        {
            NorrorelTypedId materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);

            if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
            {
                _sharedState.CompositionRows.Add(new BatchProcessingChangeCompositionMaterialRow
                {
                    MaterialId = materialId,
                    MaterialTypeName = materialTypeName
                });
            }
        }

        _sharedState.HasPendingChanges = HasPendingChanges = true;
    }

    /// <summary>
    /// Later activations only refresh when something changed, so returning to the page without
    /// edits keeps the current flyouts.
    /// </summary>
    public override async Task OnActivated()
    {
        if (!_isFirstActivation)
        {
            if (HasPendingChanges || _sharedState.HasPendingChanges)
            {
                await RefreshPlusButtonAndCompositionGridContext();
            }
        }
        else
        {
            _isFirstActivation = false;
        }
    }

    /// <summary>
    /// Rebuilds the plus button after a return to the page; the grid context is kept because it
    /// reads rows dynamically.
    /// </summary>
    private async Task RefreshPlusButtonAndCompositionGridContext()
    {
        // Empties the shared customer list; CreatePlusButton below fills it again through
        // DeterminePossibleCustomerIds.
        _possibleCustomerIds.Clear();

        // Must run before the server query, since that query is skipped when the recipe selection
        // is unchanged.
        IsSelectedRecipesIdsNotChanged();

        if (_getPossibleMaterialsFromRecipes)
        {
            List<int> recipeIds = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.ToList();

            await GetPossibleMaterialTypedIds(recipeIds, false);
        }

        // Clear objects collection if the user removes a recipe.
        if (!_isSelectedRecipesIdsNotChanged)
        {
            _sharedState.CompositionRows.Clear();
            _sharedState.MaterialTypedIds.Clear();
            _sharedState.ProductMasterIdByActiveProductId.Clear();
            NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
        }

        NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
    }

    /// <summary>
    /// The page is valid only when at least one composition row exists; otherwise an error is added
    /// and false is returned.
    /// </summary>
    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // This also moves the snapshot, so the next activation compares against the ids seen here.
        IsSelectedRecipesIdsNotChanged();

        // Collected materials are cleared only when both the page and the shared state carry
        // pending changes and the recipe selection differs from the snapshot.
        if (_sharedState.HasPendingChanges && HasPendingChanges)
        {
            // Clear objects collection if the user removes a recipe.
            if (!_isSelectedRecipesIdsNotChanged)
            {
                _sharedState.CompositionRows.Clear();
                _sharedState.MaterialTypedIds.Clear();
                _sharedState.ProductMasterIdByActiveProductId.Clear();
            }
        }

        bool hasCompositionRecipeRows = _sharedState.CompositionRows.Any();

        if (!hasCompositionRecipeRows)
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }

        return Task.FromResult(hasCompositionRecipeRows);
    }

    #endregion Methods
}
