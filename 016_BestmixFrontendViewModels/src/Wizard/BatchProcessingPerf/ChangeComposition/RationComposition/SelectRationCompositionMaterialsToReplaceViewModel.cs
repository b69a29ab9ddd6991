/*
 * Lets the user choose which materials to replace across the selected rations and what to replace
 * each one with, keeping the choices as rows in the shared batch-processing state. Each activation
 * compares the ration selection with the last one seen. If it changed, the page asks the server
 * for the typed ids in those rations' compositions and rebuilds the plus-button flyouts, which
 * only offer those materials for the rations' customers plus site items (-1). Materials picked in
 * a flyout become composition rows, and grid editors then set the replace-with type, material and,
 * for products, the version, checking each choice against the other rows. EvaluatePage checks that
 * the rows are complete and unique before the wizard moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

public class SelectRationCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Used only when recipes are added through the plus button, to lock them for batch processing
    /// before they become rows.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    private readonly ApplicationSettings _appSettings;
    private readonly SharedBatchProcessingFormulaComposition _sharedState;
    /// <summary>
    /// User-setting key that stores the concentrate composition type chosen last, so that it is
    /// preselected the next time the ration selection changes.
    /// </summary>
    private readonly NorrorelUserSettingKey _forConcentratesReplaceIn;
    /// <summary>
    /// These four sequences are lazy LINQ queries over the typed ids fetched for the selected
    /// rations, one per domain type. GetPossibleMaterialTypedIds reassigns them on each refetch,
    /// and they drive the plus-button filters and the lookup of missing products.
    /// </summary>
    private IEnumerable<int> _ingredientMaterialIds;
    private IEnumerable<int> _recipeMaterialIds;
    private IEnumerable<int> _productMasterMaterialIds;
    private IEnumerable<int> _productMaterialIds;
    /// <summary>
    /// Linked products per product master id, sorted by version. GetLinkedProducts fills it, and it
    /// is replaced with an empty dictionary on every refetch so that results from an earlier ration
    /// selection are not reused.
    /// </summary>
    private Dictionary<int, List<ListProduct>> _linkedProductsByProductMasterIdCache;
    /// <summary>
    /// Set by VerifyRationSelectionChanged and read later in the same activation, and by
    /// GetPossibleMaterialTypedIds, to decide whether state must be cleared and material ids
    /// fetched again.
    /// </summary>
    private bool _rationSelectionChanged;
    private NorrorelMenuItemCollection _compositionMaterialPlusButton;
    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _compositionContext;
    private NorrorelFormContext<SharedBatchProcessingFormulaComposition> _optionsFormContext;
    /// <summary>
    /// Snapshot of the ration ids seen at the last activation. It starts empty, so the first
    /// non-empty selection counts as a change.
    /// </summary>
    private List<int> _selectedRationIds;
    /// <summary>
    /// Starts true so that the first OnActivated skips rebuilding the grid; OnInitialized creates
    /// the grid context itself.
    /// </summary>
    private bool _firstTimeActivated = true;
    private bool _concentrateOptionVisible;
    private bool _concentrateOptionEnabled;
    private bool _replaceWithVersionColumnVisible;

    private bool FirstTimeActivated
    {
        get => _firstTimeActivated;
        set
        {
            if (_firstTimeActivated == value)
            {
                return;
            }

            _firstTimeActivated = value;
            OnPropertyChanged(nameof(FirstTimeActivated));
        }
    }

    public NorrorelMenuItemCollection CompositionMaterialPlusButton
    {
        get => _compositionMaterialPlusButton;
        private set
        {
            if (Equals(_compositionMaterialPlusButton, value))
            {
                return;
            }

            _compositionMaterialPlusButton = value;
            OnPropertyChanged(nameof(CompositionMaterialPlusButton));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CompositionContext
    {
        get => _compositionContext;
        set
        {
            if (Equals(_compositionContext, value))
            {
                return;
            }

            _compositionContext = value;
            OnPropertyChanged(nameof(CompositionContext));
        }
    }

    public NorrorelFormContext<SharedBatchProcessingFormulaComposition> OptionsFormContext
    {
        get => _optionsFormContext;
        set
        {
            if (Equals(_optionsFormContext, value))
            {
                return;
            }

            _optionsFormContext = value;
            OnPropertyChanged(nameof(OptionsFormContext));
        }
    }

    /// <summary>
    /// Alias for the shared state's list, not a copy, so the Clear in OnActivated empties the
    /// shared list until DeterminePossibleCustomerIds assigns a new one.
    /// </summary>
    private List<int> PossibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;

    private List<int> SelectedRationIds
    {
        get => _selectedRationIds;
        set
        {
            if (Equals(_selectedRationIds, value))
            {
                return;
            }

            _selectedRationIds = value;
            OnPropertyChanged(nameof(SelectedRationIds));
        }
    }

    /// <summary>
    /// Bound to the visibility of the concentrate-type option; OnActivated sets it to true when any
    /// selected ration is formulated as a concentrate.
    /// </summary>
    public bool ConcentrateOptionVisible
    {
        get => _concentrateOptionVisible;
        set
        {
            if (_concentrateOptionVisible == value)
            {
                return;
            }
            _concentrateOptionVisible = value;
            OnPropertyChanged(nameof(ConcentrateOptionVisible));
        }
    }
    
    /// <summary>
    /// True only while there are no composition rows. This stops the concentrate type from changing
    /// under rows that were fetched for the other type.
    /// </summary>
    public bool ConcentrateOptionEnabled
    {
        get => _concentrateOptionEnabled;
        set
        {
            if (_concentrateOptionEnabled == value)
            {
                return;
            }
            _concentrateOptionEnabled = value;
            OnPropertyChanged(nameof(ConcentrateOptionEnabled));
        }
    }

    /// <summary>
    /// Shows the replace-with version column; SelectedReplaceBy sets it to true as soon as any row
    /// replaces with a product.
    /// </summary>
    public bool ReplaceWithVersionColumnVisible
    {
        get => _replaceWithVersionColumnVisible;
        set
        {
            if (_replaceWithVersionColumnVisible == value)
            {
                return;
            }
            _replaceWithVersionColumnVisible = value;
            OnPropertyChanged(nameof(ReplaceWithVersionColumnVisible));
        }
    }

    /// <summary>
    /// The cast requires the shared state to be a SharedBatchProcessingFormulaComposition; any
    /// other implementation of the interface throws InvalidCastException here.
    /// </summary>
    public SelectRationCompositionMaterialsToReplaceViewModel(IFormulaChangeCompositionSharedState sharedState, NorrorelTranslateToken headerToken,
        EntityLockHelper entityLockHelper)
    {
        Header = headerToken;
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        _entityLockHelper = entityLockHelper;
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        SelectedRationIds = new List<int>();
        // Take-over-amount starts enabled; RefreshPlusButton sets it back to true on every
        // refresh, and rows copy the value when they are created.
        _sharedState.TakeOverAmountGeneral = true;
        _forConcentratesReplaceIn = UserSettingKey.BatchProcessingRationCompositionForConcentratesReplaceInOption;
    }

    /// <summary>
    /// Runs on each visit to the page. A changed ration selection discards existing rows and typed
    /// ids. Any change, here or elsewhere in the wizard, rebuilds the plus button. Every activation
    /// after the first rebuilds the grid.
    /// </summary>
    public override async Task OnActivated()
    {
        // This must run first, because _rationSelectionChanged decides both blocks below and the
        // refetch inside RefreshPlusButton.
        VerifyRationSelectionChanged();
        if (_rationSelectionChanged)
        {
            // Rows and typed ids belong to the old ration selection; keeping them could replace
            // materials that the new rations do not contain.
            _sharedState.CompositionRows.Clear();
            _sharedState.MaterialTypedIds.Clear();
            ConcentrateOptionVisible = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects.OfType<ListRation>().Any(r => r.FormulateAsConcentrate);
            // Falls back to the Concentrate type when the user has never saved a choice.
            _sharedState.ConcentrateRationCompositionType = UserSettingsService.Data.GetValueForKey(_forConcentratesReplaceIn.Name) ?? BestmixConcentratedRationType.Concentrate.Name;
            // The rows were cleared just above, so this always sets the option to enabled here.
            ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
        }

        // Changes on other wizard pages show up in _sharedState.HasPendingChanges. They also force
        // a plus-button rebuild, because the customer ids and filters depend on the selection.
        if (_rationSelectionChanged || HasPendingChanges || _sharedState.HasPendingChanges)
        {
            // Empties the shared customer id list; DeterminePossibleCustomerIds, reached through
            // RefreshPlusButton, recomputes it.
            PossibleCustomerIds.Clear();
            await RefreshPlusButton(false);
            // Resets both flags so that the next activation does no rebuild unless something
            // changes again.
            HasPendingChanges = _sharedState.HasPendingChanges = false;
        }

        if (FirstTimeActivated)
        {
            FirstTimeActivated = false;
            return;
        }

        // Builds a new grid context so that the lookups and filters reflect the material ids and
        // customers current at this activation.
        await RefreshCompositionContext();
    }

    /// <summary>
    /// Compares the current ration ids with the stored snapshot and takes a new snapshot when they
    /// differ.
    /// </summary>
    private void VerifyRationSelectionChanged()
    {
        var currentSelectedRationIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
        // The selection counts as changed when the counts differ or when any current id is not in
        // the snapshot. For example, snapshot {1,2} and current {2,3} have equal counts, but
        // Except yields {3}, so the result is true.
        _rationSelectionChanged = currentSelectedRationIds.Count != SelectedRationIds.Count ||
                                  currentSelectedRationIds.Except(SelectedRationIds).Any();
        if (_rationSelectionChanged)
        {
            SelectedRationIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        }
    }

    /// <summary>
    /// With forceRefetch false, GetPossibleMaterialTypedIds only fetches when the ration selection
    /// changed. RationTypeValueChanged passes true because the concentrate type changes the server
    /// result.
    /// </summary>
    private async Task RefreshPlusButton(bool forceRefetch = false)
    {
        _sharedState.TakeOverAmountGeneral = true;
        await GetPossibleMaterialTypedIds(forceRefetch);
        var plusButton = CreatePlusButton();
        // A null button means the user may add no material type, so an empty collection is shown
        // instead.
        CompositionMaterialPlusButton = plusButton is null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
    }

    /// <summary>
    /// Builds the options form, the plus button and the grid once. The saved grid layout is cleared
    /// before the grid context reads its user setting.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await GetPossibleMaterialTypedIds();
        CreateOptionsFormContext();
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton is null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
        // Overwrites the stored layout of the replace-material grid with an empty string, so the
        // grid built next starts from its default column layout.
        ResetCompositionGridUserSettings();
        CompositionContext = await CreateCompositionGridContext();
    }

    /// <summary>
    /// Asks the server, through GetMaterialTypedIdsFromRationsCompositions, for the typed ids of
    /// the materials in the selected rations' compositions, passing the concentrate type, and
    /// splits them by domain type. It does nothing unless the selection changed or a refetch is
    /// forced.
    /// </summary>
    private async Task GetPossibleMaterialTypedIds(bool forceRefetch = false)
    {
        HashSet<NorrorelTypedId> materialTypedIdsFromRationsComposition;
        
        if (_rationSelectionChanged || forceRefetch)
        {
            // Above 100 rations the request is split across parallel calls instead of one large
            // call.
            var isLargeSet = SelectedRationIds.Count > 100;

            materialTypedIdsFromRationsComposition = [];
            
            if (isLargeSet)
            {
                // The chunk size is the count divided by 4, e.g. 200 ids gives 50 per chunk, and
                // at most 4 requests run at the same time.
                await Parallel.ForEachAsync(
                    SelectedRationIds.ChunkList(SelectedRationIds.Count / 4),
                    new ParallelOptions
                    {
                        MaxDegreeOfParallelism = 4
                    },
                    async (chunk, _) =>
                    {
                        var arguments = new FunctionArgument().WithIntList(chunk).WithString(_sharedState.ConcentrateRationCompositionType);
                        var materialTypedIdsFromRationsCompositionFr = await ExecuteFunction(ApiFunction.GetMaterialTypedIdsFromRationsCompositions, new Ration(), arguments);
                        // HashSet is not thread-safe, and the parallel callbacks add to the same
                        // set, so every merge runs under this lock. The set also removes ids that
                        // appear in more than one chunk's result.
                        lock (materialTypedIdsFromRationsComposition)
                        {
                            foreach (var typedId in materialTypedIdsFromRationsCompositionFr.Result.Json.FromJson<HashSet<NorrorelTypedId>>())
                            {
                                materialTypedIdsFromRationsComposition.Add(typedId);
                            }
                        }
                    });
            }
            else
            {
                var arguments = new FunctionArgument().WithIntList(SelectedRationIds).WithString(_sharedState.ConcentrateRationCompositionType);
                var response = await ExecuteFunction(ApiFunction.GetMaterialTypedIdsFromRationsCompositions, new Ration(), arguments);
                // With 100 or fewer rations, a single request returns the whole set directly.
                materialTypedIdsFromRationsComposition = response.Result.Json.FromJson<HashSet<NorrorelTypedId>>();
            }
            
            // These Where/Select queries are not materialised. They are evaluated on every
            // enumeration, always over the set fetched in this call.
            _ingredientMaterialIds = materialTypedIdsFromRationsComposition
                    .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                    .Select(x => x.Id);
            _recipeMaterialIds = materialTypedIdsFromRationsComposition
                .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
                .Select(x => x.Id);
            _productMasterMaterialIds = materialTypedIdsFromRationsComposition
                .Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                .Select(x => x.Id);
            _productMaterialIds = materialTypedIdsFromRationsComposition
                .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
                .Select(x => x.Id);
            // Product-master links may differ for the new rations, so the cache starts empty after
            // each refetch.
            _linkedProductsByProductMasterIdCache = new Dictionary<int, List<ListProduct>>();
        }
    }

    /// <summary>
    /// Returns null when the user may not open any of the flyouts, which callers turn into an empty
    /// menu.
    /// </summary>
    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var alternativeMaterialSelectorFlyoutViewModels = CreateSearchableMaterialsFlyoutViewModels();
        if (alternativeMaterialSelectorFlyoutViewModels.Length == 0)
        {
            return null;
        }

        // The label depends on the products feature; without it only ingredients and recipes are
        // mentioned.
        var image = Permissions.HasFeature(BestmixFeature.UseProducts) ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct : BestmixToken.UiLabel_Add_Ingredient_Recipe;
        return NorrorelPlusButtonBuilder.Create(image, alternativeMaterialSelectorFlyoutViewModels);
    }

    /// <summary>
    /// Recomputes the customer ids before building the flyouts, because GetListFilter reads them
    /// when each flyout is created.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        DeterminePossibleCustomerIds();

        var searchableItems = new List<ISelectModelsFromSearchableFlyoutViewModel>()
        {
            CreateSelectIngredientsViewModel(),
            CreateSelectRecipesViewModel(),
            CreateSelectProductMastersFromFlyoutViewModel(),
            CreateSelectProductFromFlyoutViewModel()
        };
        // Each Create method returns null when permissions deny that type, so only the permitted
        // flyouts remain, in ingredient, recipe, product master, product order.
        return searchableItems.Where(x => x is not null).ToArray();
    }

    /// <summary>
    /// Collects the distinct customer ids of the selected rations and always adds -1.
    /// </summary>
    private void DeterminePossibleCustomerIds()
    {
        // Every selected list object must implement IHasCustomerId; otherwise the cast throws
        // InvalidCastException.
        _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects.Select(x => ((IHasCustomerId)x).CustomerId).Distinct().ToList();

        // In the selection we also consider -1 items valid (to retrieve site items)
        if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
        {
            _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
        }
    }

    /// <summary>
    /// Ingredient flyout, limited to ingredients found in the rations, for the allowed customers,
    /// whose enzyme type is empty or Phytase.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddIngredient, false))
        {
            return null;
        }

        var selectFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>(null, null, null, false);
        // True limits the list to the ingredient ids found in the selected rations' compositions.
        var materialFilter = GetListFilter<ListIngredient>(_ingredientMaterialIds, true);

        var notDemixableEnzymeFilter = new NorrorelFilter<ListIngredient>
        (
            x => x.EnzymeTypeName,
            NorrorelFilterOperator.IsNull
        );

        var phytaseEnzymeFilter = new NorrorelFilter<ListIngredient>
        (
            x => x.EnzymeTypeName,
            NorrorelFilterOperator.EqualTo,
            BestmixEnzymeType.Phytase.Name
        );

        // Either condition is enough: no enzyme type at all, or the Phytase enzyme type.
        var enzymeFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OR, notDemixableEnzymeFilter, phytaseEnzymeFilter);

        // Both the customer/material filter and the enzyme filter must match.
        var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND, materialFilter, enzymeFilter);

        selectFlyoutViewModel.Filter = ingredientFilter;
        selectFlyoutViewModel.ActOnAsyncNotification = true;

        // Selected ingredients become composition rows of the Ingredient type.
        selectFlyoutViewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
        return selectFlyoutViewModel;
    }

    /// <summary>
    /// Combines a customer filter over PossibleCustomerIds with AND and, when isFilterByMaterialIds
    /// is true, an id filter over materialIds. When it is false, an empty filter takes the place of
    /// the id filter, as the grid lookups use.
    /// </summary>
    private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds, bool isFilterByMaterialIds) where T : IListObject, IHasCustomerId
    {
        // Reads PossibleCustomerIds at the time of the call, so DeterminePossibleCustomerIds must
        // have run first.
        var filterExpressionForCustomerIds = new NorrorelFilter<T>(x => x.CustomerId, PossibleCustomerIds, false);

        NorrorelFilter<T> filterExpressionByMaterialIds;
        if (!isFilterByMaterialIds)
        {
            filterExpressionByMaterialIds = new NorrorelFilter<T>();
        }
        else
        {
            filterExpressionByMaterialIds = new NorrorelFilter<T>(x => x.Id, materialIds);
        }
        
        return new NorrorelFilter<T>(NorrorelBooleanOperator.AND, filterExpressionForCustomerIds, filterExpressionByMaterialIds); 
    }

    /// <summary>
    /// Recipe flyout, loading all recipes through GetListRecipes and filtering them to the recipes
    /// found in the rations.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectRecipesViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddRecipe, false))
        {
            return null;
        }

        var selectFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetListRecipes());
        var recipeFilter = GetListFilter<ListRecipe>(_recipeMaterialIds, true);

        selectFlyoutViewModel.Filter = recipeFilter;
        selectFlyoutViewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);
        return selectFlyoutViewModel;
    }

    /// <summary>
    /// Product-master flyout, offered only with both the active-product permission and the products
    /// feature. Its selections are turned into active products in PlusButtonEntitiesSelected.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductMastersFromFlyoutViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct, false))
        {
            return null;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            var selectFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(async () => await GetListProductMasters(), BestmixDomainType.ActiveProduct.Image,
                BestmixDomainType.ActiveProduct.TranslateToken);
            selectFlyoutViewModel.Filter = GetListFilter<ListProductMaster>(_productMasterMaterialIds, true);
            selectFlyoutViewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
            return selectFlyoutViewModel;
        }

        return null;
    }

    /// <summary>
    /// Product flyout under the same feature check, filtered to the product ids found in the
    /// rations.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductFromFlyoutViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddProduct, false))
        {
            return null;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            var selectFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProduct>(async () => await GetListProduct(), BestmixDomainType.Product.Image,
                BestmixDomainType.Product.TranslateToken);
            selectFlyoutViewModel.Filter = GetListFilter<ListProduct>(_productMaterialIds, true);
            selectFlyoutViewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Product);
            return selectFlyoutViewModel;
        }

        return null;
    }

    /// <summary>
    /// The three list loaders share one ordering. OrderByDescending on a bool puts true first, so
    /// customer-specific items (CustomerId other than -1) come before site items, then by site
    /// description and code.
    /// </summary>
    private async Task<List<ListRecipe>> GetListRecipes()
    {
        var listRecipes = await ApiClient.GetListObjects<ListRecipe>();
        return listRecipes.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }

    private async Task<List<ListProductMaster>> GetListProductMasters()
    {
        var listProductMasters = await ApiClient.GetListObjects<ListProductMaster>();
        return listProductMasters.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }

    /// <summary>
    /// Loads all products and adds any ration product ids that the general list lacks, so that the
    /// flyout's id filter can still match them.
    /// </summary>
    private async Task<List<ListProduct>> GetListProduct()
    {
        var listProducts = await ApiClient.GetListObjects<ListProduct>();
        var availableProductIds = listProducts.Select(x => x.Id).ToHashSet();

        //If there are missing products with an id from this block the user has selected a Product which was replaced by a ProductMaster in the selection screen.
        var missingProductsIds = _productMaterialIds.Except(availableProductIds);
        if (missingProductsIds.Any())
        {
            // Fetches only the missing products by id and appends them before sorting.
            var missingProducts = (await ExecuteFunction(ApiFunction.GetListProductsById, new Product(), new FunctionArgument().WithJsonObject(missingProductsIds))).Result.Json.FromJson<List<ListProduct>>();
            listProducts.AddRange(missingProducts);
        }

        return listProducts.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }

    /// <summary>
    /// Turns the entities picked in a plus-button flyout into composition rows. Recipes must be
    /// locked first, and product masters are swapped for their active product ids.
    /// </summary>
    private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
        // The selected ids are kept separately because materialIds may be replaced with product
        // ids below.
        var materialIds = args.Entities.Select(x => x.Id).ToList();
        
        var isRecipeSelectedToAdd = materialType.Name == BestmixDomainType.Recipe.Name;
        if (isRecipeSelectedToAdd)
        {
            // we try to lock same formula, since the formula to replace is probably the same masterId
            var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.BatchProcessing, args.Entities.Select(x => x.GetTypedId()).ToList(), this);
            // Cancelling the lock dialog drops the whole selection; no row is added.
            if (lockResult == LockResult.CancelCurrentAction)
            {
                return;
            }
        }
        
        var isProductMasterSelectedToAdd = materialType.Name == BestmixDomainType.ProductMaster.Name;
        if (isProductMasterSelectedToAdd)
        {
            // A master with no active product cannot be added, so an empty or null result adds
            // nothing for any of the selected masters.
            var activeProductIds = await DetermineActiveProductByProductMaster(materialIds);
            if (activeProductIds.IsNullOrEmpty())
            {
                return;
            }

            // From here on the rows use product ids, but the typed ids below still record the
            // master ids.
            materialIds = activeProductIds;
            materialType = BestmixDomainType.Product;
            // Typed ids are registered under ProductMaster, while the rows use Product marked as
            // active product. RemoveFromMaterialTypedIds depends on this pairing.
            AddMaterialsToMaterialTypedIds(args.Entities.Select(x => x.Id).ToList(), BestmixDomainType.ProductMaster.Name);
            AddMaterialsToCompositionRows(materialIds, materialType.Name, true);
        }
        else
        {
            // Other types use the same ids for the typed ids and the rows.
            AddMaterialsToMaterialTypedIds(args.Entities.Select(x => x.Id).ToList(), materialType.Name);
            AddMaterialsToCompositionRows(materialIds, materialType.Name, false);
        }
    }

    /// <summary>
    /// Appends a typed id for each material unless an equal one is already present, so adding twice
    /// creates no duplicates.
    /// </summary>
    private void AddMaterialsToMaterialTypedIds(List<int> materialIds, string materialTypeName)
    {
        foreach (var materialId in materialIds)
        {
            var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
            if (!_sharedState.MaterialTypedIds.Any(x => x == materialTypedId))
            {
                _sharedState.MaterialTypedIds.Add(materialTypedId);
            }
        }
    }

    /// <summary>
    /// Creates one row per material id not already present as a row. For each duplicate a message
    /// box is shown and the id is skipped.
    /// </summary>
    private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName, bool asActiveProduct)
    {
        foreach (var materialId in materialIds)
        {
            var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
            if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
            {
                // New rows default their replace-with type to the first permitted type and copy
                // the current take-over-amount setting.
                _sharedState.CompositionRows.Add(new BatchProcessingChangeCompositionMaterialRow
                {
                    MaterialId = materialId,
                    MaterialTypeName = materialTypeName,
                    ReplaceByTypeName = GetDefaultReplaceByTypeName(),
                    TakeOverAmount = _sharedState.TakeOverAmountGeneral,
                    MaterialAsActiveProduct = asActiveProduct
                });
            }
            else
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplace_Message);
            }
        }

        // Runs even when every id was a duplicate, so the page is marked changed in either case.
        HasPendingChanges = _sharedState.HasPendingChanges = true;
        // Any row disables the concentrate-type option until all rows are removed again.
        ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
    }

    /// <summary>
    /// Picks the first permitted replace-with type in the order ingredient, recipe, active product,
    /// product. This is the same order the grid's type lookup uses. With no permission at all it
    /// still returns Ingredient.
    /// </summary>
    private string GetDefaultReplaceByTypeName()
    {
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddIngredient, false))
        {
            return BestmixDomainType.Ingredient.Name;
        }

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddRecipe, false))
        {
            return BestmixDomainType.Recipe.Name;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct, false))
        {
            return BestmixDomainType.ActiveProduct.Name;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddProduct, false))
        {
            return BestmixDomainType.Product.Name;
        }

        return BestmixDomainType.Ingredient.Name;
    }

    private async Task RefreshCompositionContext()
    {
        CompositionContext = await CreateCompositionGridContext();
    }

    /// <summary>
    /// Writes an empty string to the grid layout key and passes true as the third argument;
    /// CreateCompositionGridContext later reads the user setting stored under that same key.
    /// </summary>
    private void ResetCompositionGridUserSettings()
    {
        var key = UserSettingKey.BatchProcessingRationCompositionReplaceMaterialGrid.Name;
        UserSettingsService.Controls.SetValueForKey(key, string.Empty, true);
    }

    /// <summary>
    /// Builds the editable grid. A fixed Replace band shows the material to replace, and a fixed
    /// With band holds the replace-with type, material and version editors.
    /// </summary>
    private async Task<NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>> CreateCompositionGridContext()
    {
        NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> ctx = new();
        // Bands are fixed and cannot be moved, so the Replace and With columns stay grouped.
        var gridBand = new NorrorelGridBand(BestmixToken.UILabel_Replace).WithAllowMoving(false).WithIsFixed();
        ctx.GridBands.Add(gridBand);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
            .WithBand(gridBand);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription)
            .WithBand(gridBand);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
            .WithIsVisible(false).WithBand(gridBand);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription)
            .WithBand(gridBand);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription)
            .WithBand(gridBand);
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version).WithBand(gridBand);
        // The status column exists only when either status setting is on, and starts hidden.
        if (_appSettings.UseRecipeStatuses || _appSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false)
                .WithBand(gridBand);
        }

        gridBand = new NorrorelGridBand(BestmixToken.UILabel_With).WithAllowMoving(false).WithIsFixed();
        ctx.GridBands.Add(gridBand);
        // The type lookup offers the same permitted types, in the same order, as
        // GetDefaultReplaceByTypeName.
        var domainTypes = new List<NorrorelDomainType>();
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddIngredient, false))
        {
            domainTypes.Add(BestmixDomainType.Ingredient);
        }

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddRecipe, false))
        {
            domainTypes.Add(BestmixDomainType.Recipe);
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct, false))
        {
            domainTypes.Add(BestmixDomainType.ActiveProduct);
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddProduct, false))
        {
            domainTypes.Add(BestmixDomainType.Product);
        }

        // Changing the type calls SelectedReplaceBy, which clears the row's replace-with choice.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ReplaceByType, domainTypes, SelectedReplaceBy)
            .WithBand(gridBand);

        // The material editor picks one of these lookup contexts by the row's ReplaceByType, so
        // the keys must match the domain types offered above.
        var masterViewModels = await CreateMaterialsGridContexts();
        ctx.AddFieldLookupMultiEntities(this, BestmixToken.UiLabel_Material,
            x => x.ReplaceWithMaterial, x => x.ReplaceByType, masterViewModels, SetReplaceWithMaterial)
            .WithShowClearButton()
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionReplaceWithCodeDecorator)
            .WithBand(gridBand).ShowSelectFromList = true;

        // The version editor lists the row's ReplaceWithVersionLinkedProducts, which
        // SetReplaceWithMaterial fills. Its visibility follows ReplaceWithVersionColumnVisible.
        var productVersionGridContext = BestmixFormContextBuilderExtensions.CreateProductVersionGridContext();
        ctx.AddFieldListLookup(NorrorelTranslateToken.Field_Version, x => x.ReplaceWithVersion, productVersionGridContext,
            x => x.ReplaceWithVersionLinkedProducts, null, onGridCellUserEdited: OnReplaceWithVersionEdited)
            .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReplaceWithVersionReadonly)
            .WithDynamicIsVisible(() => ReplaceWithVersionColumnVisible)
            .WithBand(gridBand);

        // The grid reads the shared rows on every request, so adding and removing rows elsewhere
        // shows up without rebuilding the context.
        ctx.DynamicItems = () => _sharedState.CompositionRows;

        ctx.ContextMenuItems = new NorrorelMenuItemCollection();
        // The Delete key and the context menu both remove the rows currently selected in the grid
        // after a confirmation.
        ctx.ContextMenuItems.Add(new NorrorelMenuButton
        (
            BestmixToken.Button_RemoveMaterials,
            NorrorelImage.Delete,
            CommandBuilder.Create(_ => RemoveMaterials(CompositionContext?.SelectedItems), null, Key.Delete),
            () => true
        ));
        ctx.ShowEditorButtonsAlways = true;
        // Reads the grid user setting under the key that ResetCompositionGridUserSettings emptied
        // in OnInitialized.
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingRationCompositionReplaceMaterialGrid);
        return ctx;
    }

    /// <summary>
    /// Puts the row's image as an icon in the code cell when the row has one; otherwise the
    /// decoration is empty.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        NorrorelGridCellDecoration decoration = new();
        var row = compositionRow.CurrentRow;
        if (row.Image is not null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        }

        return decoration;
    }

    /// <summary>
    /// Same as CompositionCodeDecorator, but uses the replace-with material's image.
    /// </summary>
    private NorrorelGridCellDecoration CompositionReplaceWithCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        NorrorelGridCellDecoration decoration = new();
        var row = compositionRow.CurrentRow;
        if (row.ReplaceWithImage is not null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.ReplaceWithImage));
        }

        return decoration;
    }

    /// <summary>
    /// Rows are removed only when the confirmation returns true. GetValueOrDefault treats a null
    /// result, as from Cancel, as false.
    /// </summary>
    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        if (selection.Any() &&
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                BestmixToken.MsgBox_RemoveMaterialsTitle,
                MsgBoxButton.YesNoCancel,
                MsgBoxImage.Question).GetValueOrDefault())
        {
            // Typed ids are removed before the rows, because their removal reads each row's
            // material.
            RemoveFromMaterialTypedIds(selection);
            _sharedState.CompositionRows.RemoveRange(selection);
            CompositionContext?.SelectedItems.Clear();
            HasPendingChanges = _sharedState.HasPendingChanges = true;
            // Emptying the grid enables the concentrate-type option again.
            ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
        }
    }

    /// <summary>
    /// Removes each selected row's typed id, using the id under which PlusButtonEntitiesSelected
    /// registered it.
    /// </summary>
    private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        foreach (var compositionRow in selection)
        {
            // Every row except a product row added as an active product was registered under its
            // own typed id.
            if (compositionRow.MaterialType != BestmixDomainType.Product || !compositionRow.MaterialAsActiveProduct)
            {
                _sharedState.MaterialTypedIds.Remove(compositionRow.MaterialTypedId);
            }
            else
            {
                // Active product rows were registered under their product master id, so that id is the
                // one removed. The cast requires Material to be a ListProduct.
                _sharedState.MaterialTypedIds.Remove(NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, ((ListProduct)compositionRow.Material).ProductMasterId));
            }
        }
    }

    /// <summary>
    /// Builds one lookup grid per replace-with type. These lists use the customer filter only
    /// (isFilterByMaterialIds false), so any material of the allowed customers can be chosen, not
    /// only those found in the rations.
    /// </summary>
    private async Task<Dictionary<NorrorelDomainType, INorrorelGridContext>> CreateMaterialsGridContexts()
    {
        // All three lists are loaded in sequence on every grid rebuild, even when the products
        // feature is off.
        var ingredients = await ApiClient.GetListObjects<ListIngredient>();
        var productMasters = await ApiClient.GetListObjects<ListProductMaster>();
        var recipes = await ApiClient.GetListObjects<ListRecipe>();
        
        var ingredientContext = GridContextBuilder.CreateLookupEditContext(ingredients).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
            (ctx2, gridFiltersActive) =>
                NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive,
                    Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Update, false))
        ));
        var demixableIngredientFilter = new NorrorelFilter<ListIngredient>(x=> x.EnzymeTypeName, NorrorelFilterOperator.IsNull);
        var phytaseOnlyEnzymeFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.EqualTo, BestmixEnzymeType.Phytase.Name);
        var demixableEnzymeFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OR, demixableIngredientFilter, phytaseOnlyEnzymeFilter);
        // Replace-with ingredients are limited to the allowed customers, to an empty or Phytase
        // enzyme type, and to the site filters from FilterHelper.
        var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND, GetListFilter<ListIngredient>(_ingredientMaterialIds, false), demixableEnzymeFilter, FilterHelper.GetIngredientSiteFilters<ListIngredient>()); 
        ingredientContext.FixedFilter = ingredientFilter;
        // The select-from-list dialog is given the same filter as the lookup, so both offer the
        // same items.
        ingredientContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg => await SelectFromListCommand(arg, ingredientFilter));

        var recipeContext = GridContextBuilder.CreateLookupEditContext(recipes).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
            (ctx2, gridFiltersActive) =>
                NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive,
                    Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, EntityPermission.Update, false))
        ));
        var recipeFilter = GetListFilter<ListRecipe>(_recipeMaterialIds, false); 
        recipeContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg => await SelectFromListCommand(arg, recipeFilter));
        recipeContext.FixedFilter = recipeFilter;
        
        var viewModels = new Dictionary<NorrorelDomainType, INorrorelGridContext>
        {
            { BestmixDomainType.Ingredient, ingredientContext },
            { BestmixDomainType.Recipe, recipeContext }
        };

        // Both product entries list product masters. For Product, SetReplaceWithMaterial resolves
        // the chosen master to its linked products and versions; for ActiveProduct, it resolves
        // the master's active product.
        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            var productMasterContext = GridContextBuilder.CreateLookupEditContext(productMasters).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                (ctx2, gridFiltersActive) =>
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive,
                        Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, EntityPermission.Update, false))
            ));
            var productMasterFilter = GetListFilter<ListProductMaster>(_productMasterMaterialIds, false);
            productMasterContext.FixedFilter = productMasterFilter;
            productMasterContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg => await SelectFromListCommand(arg, productMasterFilter));
            viewModels.Add(BestmixDomainType.ActiveProduct, productMasterContext);

            var productContext = GridContextBuilder.CreateLookupEditContext(productMasters).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                (ctx2, gridFiltersActive) =>
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive,
                        Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, EntityPermission.Update, false))
            ));
            productContext.FixedFilter = productMasterFilter;
            productContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg => await SelectFromListCommand(arg, productMasterFilter));
            viewModels.Add(BestmixDomainType.Product, productContext);
        }

        return viewModels;
    }

    /// <summary>
    /// The options form edits the shared state directly. It holds the take-over-amount checkbox and
    /// the concentrate-type lookup, which is visible and enabled through the dynamic flags.
    /// </summary>
    private void CreateOptionsFormContext()
    {
        var ctx = new NorrorelFormContext<SharedBatchProcessingFormulaComposition>();
        ctx.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmountGeneral, TakeOverAmountChanged);
        ctx.AddFieldEnumLookup(BestmixToken.Field_ForConcentratesReplaceIn, x => x.ConcentrateRationCompositionType, BestmixConcentratedRationType.GetAll(), RationTypeValueChanged, DisplayWidth.Auto).WithDynamicIsVisible(() => ConcentrateOptionVisible).WithDynamicIsEnabled(() => ConcentrateOptionEnabled);

        ctx.Entity = _sharedState;
        OptionsFormContext = ctx;
    }

    /// <summary>
    /// Sets the general flag and copies it onto every existing row, overwriting any per-row value.
    /// </summary>
    private Task TakeOverAmountChanged(bool takeOverAmount)
    {
        _sharedState.TakeOverAmountGeneral = takeOverAmount;
        HasPendingChanges = _sharedState.HasPendingChanges = true;
        foreach (var selectedMaterial in _sharedState.CompositionRows)
        {
            selectedMaterial.TakeOverAmount = takeOverAmount;
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Changing the concentrate type discards all rows, saves the choice as the user default, and
    /// refetches the rations' materials for the new type.
    /// </summary>
    private async Task RationTypeValueChanged(string arg)
    {
        // A name that GetByName does not recognise stores null.
        _sharedState.ConcentrateRationCompositionType = BestmixConcentratedRationType.GetByName(arg)?.Name;
        // Rows were picked from the materials of the old type, so they are all dropped.
        _sharedState.CompositionRows.Clear();
        UserSettingsService.Data.SetValueForKey(_forConcentratesReplaceIn.Name, arg, false);
        HasPendingChanges = _sharedState.HasPendingChanges = true;
        ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
        // forceRefetch is needed because the ration selection itself did not change, so
        // GetPossibleMaterialTypedIds would otherwise skip the fetch.
        await RefreshPlusButton(true);
    }

    /// <summary>
    /// Opens the select-from-list dialog for one grid row, with the same filter as that type's
    /// lookup, and applies the chosen item as the row's replace-with material.
    /// </summary>
    private async Task SelectFromListCommand<T>(object batchProcessingChangeCompositionMaterialRow, NorrorelFilter<T> filter) where T : class, IListObject
    {
        // Commands invoked without a composition row do nothing.
        if (batchProcessingChangeCompositionMaterialRow is not BatchProcessingChangeCompositionMaterialRow rowEntity)
        {
            return;
        }

        // Only saved selections and query definitions for the same domain object type T are
        // offered in the dialog.
        var selections = (await ApiClient.GetListObjects<ListSelection>()).Where(x => x.DomainType.DomainObjectType == typeof(T));
        var queryDefinitions = (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType.DomainObjectType == typeof(T));
        var queryDefinitionExecutor = new QueryDefinitionSelectionHelper(ApiClient);
        var dlg = new SelectFromListDialogViewModel<T>(false, filter,  () => null, selections, queryDefinitions, queryDefinitionExecutor.QueryExecutor);
        await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
        {
            var result = await DialogProvider.ShowDialog(dlg, this);
            if (result)
            {
                // Confirming the dialog with nothing selected leaves the row unchanged.
                if (dlg.SelectedItem == null)
                {
                    return;
                }
                await SetReplaceWithMaterial(rowEntity, dlg.SelectedItem);
                UiThreadInvoker.FocusResetter.SetFocus(null);
            }
        });
    }

    private async Task SetReplaceWithMaterial(BatchProcessingChangeCompositionMaterialRow row, IListObject material)
    {
        //For reset problems
        OldReplaceCompositionMaterialData oldRowData = new(row);
        // Keeps the chosen item, because for Product rows material is replaced below by the
        // active-version product.
        var selectedMaterial = material;
        
        // Provisional values; every failure path below restores or clears them through
        // ClearReplaceWithValue.
        row.ReplaceWithMaterialId = material?.Id;
        row.ReplaceByMaterialTypeName = material?.GetMappedDomainType().DomainObjectType.Name;
        // Starts a fresh list so that the version choices from a previous master do not remain.
        row.ReplaceWithVersionLinkedProducts = new List<ListProduct>();

        // For Product rows the chosen item is a product master. Its linked products, sorted by
        // version, become the version choices, and the one marked ActiveVersion is the product
        // that is used.
        if (row.ReplaceByTypeName == BestmixDomainType.Product.Name)
        {
            if (material is null)
            {
                // Clearing the lookup on a Product row resets all replace-with fields to null.
                ClearReplaceWithValue(row);
                return;
            }

            var products = await GetLinkedProducts(material);
            if (!ValidateLinkedProducts(products))
            {
                // A master without linked products shows a message, and the row returns to its
                // previous choice.
                ClearReplaceWithValue(row, oldRowData);
                return;
            }
            // When no linked product is active, material becomes null, and the else branch below
            // restores the previous choice.
            material = products.FirstOrDefault(x => x.ActiveVersion);
            row.ReplaceWithVersionLinkedProducts.AddRange(products);
        }

        HasPendingChanges = _sharedState.HasPendingChanges = true;
        // Only a non-null material that differs from the previous one by domain key is validated
        // and stored. Choosing the same material again restores the old data.
        if (material != null && material.DomainKey != oldRowData.ReplaceWithMaterial?.DomainKey)
        {
            var materialId = selectedMaterial.Id;
            var miKind = row.ReplaceByTypeName;

            // Active products are checked for uniqueness under the master's id with the
            // ProductMaster type, and the resolved active product id is stored on the row.
            if (miKind == BestmixDomainType.ActiveProduct.Name)
            {
                var activeProductIds = await DetermineActiveProductByProductMaster([materialId]);
                if (activeProductIds.IsNullOrEmpty())
                {
                    ClearReplaceWithValue(row, oldRowData);
                    return;
                }
                row.ReplaceWithProductId = activeProductIds.First();
                miKind = BestmixDomainType.ProductMaster.Name;
            }
            // Products are also compared under their master's id. For example, master 7 gives the
            // typed id (ProductMaster, 7) whichever of its versions is chosen.
            if (miKind == BestmixDomainType.Product.Name)
            {
                miKind = BestmixDomainType.ProductMaster.Name;
            }
            
            var materialTypedId = NorrorelTypedId.Create(miKind, materialId);
            // Rejects a material that another row already replaces with; in that case the row
            // keeps its old choice.
            if (!ValidateMaterialsToReplaceWith(row, materialTypedId))
            {
                ClearReplaceWithValue(row, oldRowData);
                return;
            }

            row.ReplaceWithMaterialId = selectedMaterial.Id;
            row.ReplaceByMaterialTypeName = selectedMaterial.GetMappedDomainType().DomainObjectType.Name;
            // For Product rows, the stored product id is the active-version product's id, while
            // ReplaceWithMaterialId stays the master's id.
            if (row.ReplaceByTypeName == BestmixDomainType.Product.Name)
            {
                row.ReplaceWithProductId = material.Id;
            }

            // Takes the version from the product when there is one, else from the material; it
            // stays null when neither implements IHasVersion.
            row.ReplaceWithVersion = ((row.ReplaceWithProduct ?? row.ReplaceWithMaterial) as IHasVersion)?.DisplayVersion;
        }
        else
        {
            // Re-choosing the same material restores the old data; a null pick clears every
            // replace-with field.
            if (selectedMaterial is not null)
            {
                ClearReplaceWithValue(row, oldRowData);
            }
            else
            {
                ClearReplaceWithValue(row);
            }
        }
    }

    /// <summary>
    /// Handles an edit in the version column: the chosen linked product becomes the row's product
    /// and version. It is ignored when the row has no replace-with material or the value is not a
    /// ListProduct.
    /// </summary>
    private Task OnReplaceWithVersionEdited(RowCellValue value)
    {
        if (value.CurrentRow is BatchProcessingChangeCompositionMaterialRow { ReplaceWithMaterialId: not null } row &&
            value.CellValue is ListProduct product)
        {
            row.ReplaceWithProductId = product.Id;
            row.ReplaceWithVersion = product.Version;
            HasPendingChanges = _sharedState.HasPendingChanges = true;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Without old data, all five replace-with fields become null. With it, they return to the
    /// snapshot taken before the edit.
    /// </summary>
    private static void ClearReplaceWithValue(BatchProcessingChangeCompositionMaterialRow row, OldReplaceCompositionMaterialData oldRowData = null)
    {
        // If the replacing material was not changed, the membervariables are reset to their state befor the edit occured
        row.ReplaceWithMaterialId = oldRowData?.ReplaceWithMaterialId;
        row.ReplaceByMaterialTypeName = oldRowData?.ReplaceByMaterialTypeName;
        row.ReplaceWithProductId = oldRowData?.ReplaceWithProductId;
        row.ReplaceWithVersion = oldRowData?.ReplaceWithVersion;
        row.ReplaceWithVersionLinkedProducts = oldRowData?.ReplaceWithVersionLinkedProducts;
    }
    
    /// <summary>
    /// Reads the linked products from the cache, or fetches them once per master id and caches them
    /// sorted by ascending version. The cache must have been created by
    /// GetPossibleMaterialTypedIds.
    /// </summary>
    private async Task<IList<ListProduct>> GetLinkedProducts(IListObject productMaster)
    {
        if (!_linkedProductsByProductMasterIdCache.TryGetValue(productMaster.Id, out var products))
        {
            var response = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(productMaster.Id));
            products = response.Result.Json.FromJson<List<ListProduct>>().OrderBy(x => x.Version).ToList();
            _linkedProductsByProductMasterIdCache[productMaster.Id] = products;
        }
        
        return products;
    }
    
    /// <summary>
    /// Shows a warning and returns false when the list is null or empty.
    /// </summary>
    private bool ValidateLinkedProducts(IList<ListProduct> linkedProducts)
    {
        if (linkedProducts.IsNullOrEmpty())
        {
            DialogProvider.ShowMessageBox(
                this,
                NorrorelTranslateToken.MsgBox_NoProductsForMaster,
                NorrorelTranslateToken.MsgBox_NoProductsForMasterTitle,
                MsgBoxButton.OK,
                MsgBoxImage.Exclamation
            );
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Returns false, after a message, when any other row already replaces with the same typed id,
    /// or, with recipe versions on, with a recipe of the same formula master.
    /// </summary>
    private bool ValidateMaterialsToReplaceWith(BatchProcessingChangeCompositionMaterialRow row, NorrorelTypedId materialTypedId)
    {
        // Read from the row's replace-with material as it stands during the edit.
        var currentRecipeMasterGuid = (row.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;

        foreach (var compositionRow in _sharedState.CompositionRows)
        {
            // The row being edited is skipped, so re-validating its own value never counts as a
            // conflict.
            if (row == compositionRow)
            {
                continue;
            }
            
            var compositionRecipeMasterGuid = (compositionRow.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;
            var hasSameReplaceWithMaterial = materialTypedId == compositionRow.ReplaceWithMaterialTypedId;
            // Two versions of one recipe share a FormulaMasterGuid, so with recipe versions on,
            // picking version 2 here while another row uses version 1 counts as a duplicate.
            var isSameRecipeVersion = _appSettings.UseRecipeVersions 
                                      && currentRecipeMasterGuid.HasValue 
                                      && compositionRecipeMasterGuid.HasValue 
                                      && currentRecipeMasterGuid == compositionRecipeMasterGuid;
            if (hasSameReplaceWithMaterial || isSameRecipeVersion)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplaceWith_Message);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks every pair of rows, the same row included, and fails at the first conflict.
    /// </summary>
    private bool ValidateSameMaterialsSelected()
    {
        var valid = true;
        foreach (var compositionRow in _sharedState.CompositionRows)
        {
            var replaceableMaterialTypedId = compositionRow.MaterialTypedId;
            var replaceWithMaterialTypedId = compositionRow.ReplaceWithMaterialTypedId;

            var replaceRecipeMasterGuid = (compositionRow.Material as ListRecipe)?.FormulaMasterGuid;
            var replaceWithRecipeMasterGuid = (compositionRow.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;

            // The pair includes the row itself, so a row that replaces a material with itself is
            // also invalid.
            foreach (var compositionRowToCompare in _sharedState.CompositionRows)
            {
                if (CheckMultipleRecipeVersions(compositionRow, compositionRowToCompare, replaceRecipeMasterGuid, replaceWithRecipeMasterGuid))
                {
                    valid = false;
                    break;
                }

                var compareReplaceableMaterialTypedId = compositionRowToCompare.MaterialTypedId;
                var compareReplaceWithMaterialTypedId = compositionRowToCompare.ReplaceWithMaterialTypedId;
                // A row's replace-with material must not be any row's material, and the reverse.
                // For example, X→Y in one row and Y→Z in another fails, because Y appears on both
                // sides.
                if (compareReplaceableMaterialTypedId == replaceWithMaterialTypedId
                    || compareReplaceWithMaterialTypedId == replaceableMaterialTypedId)
                {
                    valid = false;
                    break;
                }
            }
            
            if (!valid)
            {
                break;
            }
        }

        return valid;
    }

    /// <summary>
    /// Asks the server, through GetActiveProductIdsToAddToComposition, which product ids are active
    /// for the given master ids, passing the ProductMaster type name. Callers treat a null or empty
    /// result as "none".
    /// </summary>
    private async Task<List<int>> DetermineActiveProductByProductMaster(List<int> productMasterIds)
    {
        var arguments = new FunctionArgument().WithIntList(productMasterIds).WithString(BestmixDomainType.ProductMaster.Name);
        var response = await ExecuteFunction(ApiFunction.GetActiveProductIdsToAddToComposition, new Product(), arguments);
        return response.Result.Json.FromJson<List<int>>();
    }

    /// <summary>
    /// Changing the replace-with type discards the row's chosen material, product, version and
    /// version choices.
    /// </summary>
    private Task SelectedReplaceBy(BatchProcessingChangeCompositionMaterialRow row, NorrorelDomainType domainType)
    {
        row.ReplaceByTypeName = domainType.Name;
        row.ReplaceWithMaterialId = null;
        row.ReplaceWithProductId = null;
        row.ReplaceWithVersion = null;
        row.ReplaceWithVersionLinkedProducts = null;

        // Recomputed over all rows, so the version column hides again once no row replaces with a
        // product.
        ReplaceWithVersionColumnVisible = _sharedState.CompositionRows.Any(x => x.ReplaceByTypeName == BestmixDomainType.Product.Name);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Collects every error instead of stopping at the first, and allows the next step only when
    /// none were found.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        if (!_sharedState.CompositionRows.Any())
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }

        // Each row needs a replace-with material. A row whose chosen material maps to the Product
        // type also needs a resolved product id.
        if (_sharedState.CompositionRows.Any(x => !x.ReplaceWithMaterialId.HasValue ||
                                                  (x.ReplaceByMaterialTypeName == BestmixDomainType.Product.Name && !x.ReplaceWithProductId.HasValue)))
        {
            Errors.Add(BestmixToken.UILabel_NeedsToSelectMaterials);
        }

        if (!ValidateSameMaterialsSelected())
        {
            Errors.Add(BestmixToken.UILabel_AllMaterialsAndReplaceWithMaterialsHaveToBeUnique);
        }

        await Task.CompletedTask;
        return !Errors.Any();
    }

    /// <summary>
    /// Detects a recipe-version clash between two different rows when recipe versions are on: one
    /// row's replace-with recipe shares a formula master with the other row's material, or the
    /// other way round.
    /// </summary>
    private bool CheckMultipleRecipeVersions(BatchProcessingChangeCompositionMaterialRow compositionRow,
        BatchProcessingChangeCompositionMaterialRow compositionRowToCompare, Guid? replaceRecipeMasterGuid,
        Guid? replaceWithRecipeMasterGuid)
    {
        if (!_appSettings.UseRecipeVersions || compositionRow == compositionRowToCompare)
        {
            return false;
        }

        // Null when the other row's material is not a recipe; the null checks below keep two nulls
        // from counting as a match.
        var compareRecipeMasterGuid = (compositionRowToCompare.Material as ListRecipe)?.FormulaMasterGuid;

        if (compareRecipeMasterGuid is not null
            && replaceWithRecipeMasterGuid is not null
            && compareRecipeMasterGuid == replaceWithRecipeMasterGuid)
        {
            return true;
        }

        // The reverse direction: the other row's replace-with recipe against this row's own
        // material.
        var compareReplaceWithRecipeMasterGuid = (compositionRowToCompare.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;
        if (compareReplaceWithRecipeMasterGuid is not null
            && replaceRecipeMasterGuid is not null
            && compareReplaceWithRecipeMasterGuid == replaceRecipeMasterGuid)
        {
            return true;
        }

        return false;
    }
}
