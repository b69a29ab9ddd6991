/*
 * Lets the user pick the materials (ingredients, recipes, product masters and product versions)
 * that will get cost constraints for the recipes chosen elsewhere in the wizard, keeping the picks
 * in a shared state object that other pages also read. On activation it compares the recipe ids in
 * the shared configuration with the ones it last saw. When they differ it clears earlier picks,
 * asks the server for the material typed ids of those recipes and splits them by domain type.
 * Those id sets and the recipes' customer ids become the filters of the plus-button flyouts, which
 * are then rebuilt. Flyout picks are appended to the shared SelectedMaterials list, the grid reads
 * that list live, its context menu removes rows, and EvaluatePage requires at least one row.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints;

public class SelectMaterialsForCostConstraintsViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Recipe ids seen at the last activation; it starts empty, so the first activation with any
    /// recipe selected counts as a change.
    /// </summary>
    private List<int> _selectedRecipeIds = [];
    /// <summary>
    /// Passed in by the caller and shared with other pages: configuration, selected material rows,
    /// customer ids and the pending-changes flag all live here.
    /// </summary>
    private readonly RecipeChangeMaterialCostConstraintsSharedState _sharedState;
    /// <summary>
    /// Set only in GetPossibleMaterialTypedIds; null until the first recipe change, and still null
    /// when the server response has no id list. Each holds a deferred Where/Select query over that
    /// response list.
    /// </summary>
    private IEnumerable<int> _ingredientMaterialIds;
    private IEnumerable<int> _recipeMaterialIds;
    private IEnumerable<int> _productMasterMaterialIds;
    private IEnumerable<int> _productVersionMaterialIds;

    private List<int> SelectedRecipeIds
    {
        get => _selectedRecipeIds;
        set
        {
            // List<int> does not override Equals, so this is a reference check; assigning a new
            // list with the same contents still raises the change notification.
            if (Equals(_selectedRecipeIds, value))
            {
                return;
            }

            _selectedRecipeIds = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Written by VerifyRecipeSelectionChanged and read later in the same activation by OnActivated
    /// and GetPossibleMaterialTypedIds.
    /// </summary>
    private bool _recipeSelectionChanged;
    private NorrorelMenuItemCollection _buttons = new();

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Composition;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
            {
                return;
            }

            _buttons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> materialsGridContext;

    public NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> MaterialsGridContext
    {
        get => materialsGridContext;
        set
        {
            if (Equals(materialsGridContext, value))
            {
                return;
            }

            materialsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The plus button is first built before any material or customer ids are loaded; OnActivated
    /// rebuilds it once they are known.
    /// </summary>
    public SelectMaterialsForCostConstraintsViewModel(RecipeChangeMaterialCostConstraintsSharedState sharedState)
    {
        _sharedState = sharedState;
        Header = BestmixToken.UILabel_SelectTheMaterials;
        CreatePlusButton();
        CreateMaterialSelectionGridContext();
    }
    
    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Must run before the pending check below, because it refreshes SelectedRecipeIds and sets
        // the flag both branches depend on.
        VerifyRecipeSelectionChanged();

        // Without pending changes on this page or in the shared state, the existing id sets,
        // customer ids and flyouts are kept as they are.
        if (HasPendingChanges || _sharedState.HasPendingChanges)
        {
            if (_recipeSelectionChanged)
            {
                // Rows picked for the previous recipe set are dropped, since the allowed materials
                // are about to be recalculated.
                _sharedState.SelectedMaterials.Clear();
            }

            await GetPossibleMaterialTypedIds();
            DeterminePossibleCustomerIds();
            // Rebuilt after the id sets and customer ids, so the new flyouts get filters built
            // from the fresh values.
            CreatePlusButton();
        }
    }

    /// <summary>
    /// The selection counts as changed when the counts differ or the configuration holds an id not
    /// seen before. Example: configuration {1,2,3}, seen {1,2,4}: counts match, but Except yields
    /// {3}, so the flag is set.
    /// </summary>
    private void VerifyRecipeSelectionChanged()
    {
        var previouslySelectedRecipes = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
        _recipeSelectionChanged = previouslySelectedRecipes.Count != SelectedRecipeIds.Count ||
                                  previouslySelectedRecipes.Except(SelectedRecipeIds).Any();

        if (_recipeSelectionChanged)
        {
            // ToList takes a copy, so later edits to the configuration list do not alter this
            // snapshot.
            SelectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        }
    }

    private async Task GetPossibleMaterialTypedIds()
    {
        if (_recipeSelectionChanged)
        {
            var recipeTypedIdSource = BestmixChangeConstraintsForOption.Composition.Name.DetermineTypedIdSource();


            var arg = new DetermineMaterialTypedIdsFromRecipesArg(
                _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList(), recipeTypedIdSource);

            // The call result is JSON; MaterialTypedIds may be null, which the ?. operators below
            // carry through as null id sets.
            var materialTypedIds = (await ExecuteFunction(ApiFunction.DetermineMaterialTypedIdsFromRecipes,
                new Configuration(), arg)).Result.Json.FromJson<DetermineMaterialTypedIdsFromRecipesResponse>()
                .MaterialTypedIds;

            // Each set keeps only the ids whose domain type name matches; all four read the same
            // response list.
            _ingredientMaterialIds = materialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                .Select(x => x.Id);

            _recipeMaterialIds = materialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
                .Select(x => x.Id);

            _productMasterMaterialIds = materialTypedIds
                ?.Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(x => x.Id);

            _productVersionMaterialIds = materialTypedIds?.Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
                .Select(x => x.Id);
        }
    }

    /// <summary>
    /// Collects the distinct customer ids of the selected recipe list objects; the cast throws if a
    /// list object does not implement IHasCustomerId.
    /// </summary>
    private void DeterminePossibleCustomerIds()
    {
        _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.Selections.ObjectCollection1
            .ListObjects.Select(x => ((IHasCustomerId)x).CustomerId).Distinct().ToList();
        
        // -1 is added once, so the customer filter also admits entries with customer id -1.
        // Example: recipes with customers 5, 5 and 7 give [5, 7, -1].
        if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
        {
            _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
        }
    }
 

    /// <summary>
    /// Flyouts without permission come back null and are dropped; with none left the collection is
    /// emptied, so no plus button appears.
    /// </summary>
    private void CreatePlusButton()
    {
        var viewModels = CreateSearchableMaterialsFlyoutViewModels();

        if (viewModels.Length == 0)
        {
            Buttons = new NorrorelMenuItemCollection();
        }
        else
        {
            // The button label depends on the UseProducts feature only, not on which flyouts
            // survived.
            var token = Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_AddMaterial
                : BestmixToken.UiLabel_Add_Ingredient_Recipe;

            var plusButton = NorrorelPlusButtonBuilder.Create(token, viewModels);
            Buttons = new NorrorelMenuItemCollection
            {
                plusButton
            };
        }
    }

    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        var viewModels = new[]
        {
            CreateSelectIngredientsViewModel(),
            CreateSelectRecipesViewModel(),
            CreateSelectProductMastersFromFlyoutViewModel(),
            CreateSelectProductVersionsFromFlyoutViewModel()
        };
        // The remaining flyouts keep the order of the array above.
        return viewModels.Where(x => x is not null).ToArray();
    }

    private ISelectModelsFromSearchableFlyoutViewModel
        CreateSelectIngredientsViewModel()
    {
        // Without the add-ingredient permission this flyout is left out of the plus button.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient) == false)
        {
            return null;
        }

        var viewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>(null, null, null, false);

        viewModel.Filter = GetListIngredientFilter();

        viewModel.ActOnAsyncNotification = true;

        viewModel.EntitiesSelected += async (_, args) =>
        {
            await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
        };

        return viewModel;
    }

    /// <summary>
    /// Builds (customer in the selected customers AND id in the ingredient ids) AND (a filter on
    /// EnzymeTypeName from the selector alone OR EnzymeTypeName not Phytase) AND the ingredient
    /// site filters.
    /// </summary>
    private INorrorelFilter GetListIngredientFilter()
    {
        var filter = GetListFilter<ListIngredient>(_ingredientMaterialIds);

        var filterNullEnzymeTypeName = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);

        var filterNotEqualsPhytaseEnzymeTypeName = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName,
           NorrorelFilterOperator.NotEquals, BestmixEnzymeType.Phytase.Name);

        var singleFilterNullOrNotEqualsPhytaseEnzyme = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OR,
            new[] { filterNullEnzymeTypeName, filterNotEqualsPhytaseEnzymeTypeName });

        filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND,
            new[] { filter, singleFilterNullOrNotEqualsPhytaseEnzyme });

        filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND,
            new[] { filter, FilterHelper.GetIngredientSiteFilters<ListIngredient>() });

        return filter;
    }

    private ISelectModelsFromSearchableFlyoutViewModel
        CreateSelectRecipesViewModel()
    {
        // Without the add-recipe permission this flyout is left out.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe) == false)
        {
            return null;
        }

        // Recipes are loaded lazily through GetListRecipes and restricted to the recipe material
        // ids.
        var viewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(
                async () => await GetListRecipes());

        var filter = GetListFilter<ListRecipe>(_recipeMaterialIds);
        
        viewModel.Filter = filter;

        viewModel.EntitiesSelected += async (_, args) =>
        {
            await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);
        };

        return viewModel;
    }

    private ISelectModelsFromSearchableFlyoutViewModel
        CreateSelectProductMastersFromFlyoutViewModel()
    {
        // Both the function permission and the UseProducts feature are required; either one
        // missing returns null.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct) == false)
        {
            return null;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) == false)
        {
            return null;
        }

        var viewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(
                async () => await GetListProductMasters(), BestmixDomainType.ActiveProduct.Image,
                BestmixDomainType.ActiveProduct.TranslateToken, true);

        var filter = GetListFilter<ListProductMaster>(_productMasterMaterialIds);
        viewModel.Filter = filter;

        viewModel.EntitiesSelected += async (_, args) =>
        {
            await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
        };

        return viewModel;
    }

    private ISelectModelsFromSearchableFlyoutViewModel
        CreateSelectProductVersionsFromFlyoutViewModel()
    {
        // Both the add-product permission and the UseProducts feature are required for this
        // flyout.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct) == false)
        {
            return null;
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) == false)
        {
            return null;
        }

        var viewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListProductMasterWrapper>(
                async () => await GetFormulaListProductMasterWrappers(),
                BestmixDomainType.Product.Image,
                BestmixDomainType.Product.TranslateToken, true, false, null, false);

        // The flyout lists product masters, so the product version ids are mapped to their masters
        // via the list object cache. Example: versions 11 and 12 both under master 3 give the id
        // list [3]; no version ids give an empty list.
        var products = _productVersionMaterialIds.IsNullOrEmpty()
            ? []
            : ApiClient.ListObjectCache.Get<ListProduct>(_productVersionMaterialIds);

        var productMasterIds = products.IsNullOrEmpty()
            ? []
            : products.Select(p => p.ProductMasterId).Distinct().ToList();

        var listProductMasterFilter = GetListFilter<FormulaListProductMasterWrapper>(productMasterIds);

        viewModel.Filter = listProductMasterFilter;

        viewModel.EntitiesSelected += async (_, args) =>
        {
            await OnChooseProductMasterProductVersionSelected(args);
        };

        return viewModel;
    }

    /// <summary>
    /// Wraps every product master by id and sorts the same way as the other list loaders:
    /// customer-specific entries first, then by site description, then by code.
    /// </summary>
    private async Task<List<FormulaListProductMasterWrapper>>
        GetFormulaListProductMasterWrappers()
    {
        var listProductMasters = await ApiClient.GetListObjects<ListProductMaster>();

        return listProductMasters.Select(r =>
                new FormulaListProductMasterWrapper(r.Id))
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }


    /// <summary>
    /// OrderByDescending on a bool puts true first, so recipes whose customer id is not -1 lead,
    /// followed by site description and code.
    /// </summary>
    private async Task<List<ListRecipe>> GetListRecipes()
    {
        var listRecipes = await ApiClient.GetListObjects<ListRecipe>();

        return
            listRecipes
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code)
                .ToList();
    }
    
    private async Task<List<ListProductMaster>> GetListProductMasters()
    {
        var listProductMasters = await ApiClient.GetListObjects<ListProductMaster>();

        return listProductMasters
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// Combines by AND a customer-id membership filter on the shared customer ids and an id
    /// membership filter on the given ids.
    /// </summary>
    private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds)
        where T : IListObject, IHasCustomerId
    {
        var filterCustomers = new NorrorelFilter<T>(x => x.CustomerId,
            _sharedState.CustomerIdsFromSelectedFormula);

        var filterMaterialIds = new NorrorelFilter<T>(x => x.Id,
            materialIds);

        return new NorrorelFilter<T>(NorrorelBooleanOperator.AND,
            new[] { filterCustomers, filterMaterialIds });
    }
    

    /// <summary>
    /// The helper resolves a product version from the chosen masters, limited to the known product
    /// version ids; a non-null result is added as a Product row.
    /// </summary>
    private async Task OnChooseProductMasterProductVersionSelected(EntitiesSelectedEventArgs args)
    {
        var selectedProduct = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(this,
            args.Entities,
            [], _productVersionMaterialIds.ToHashSet());

        if (selectedProduct != null)
        {
            await PlusButtonEntitiesSelected(
                new EntitiesSelectedEventArgs { Entities = [selectedProduct] },
                BestmixDomainType.Product);
        }
    }

    /// <summary>
    /// Adds one row per picked id unless a row with the same typed id already exists, so repeated
    /// picks are ignored. Both branches end by marking pending changes.
    /// </summary>
    private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
       var materialIds = args.Entities.Select(x => x.Id).ToList();

        // Product masters need the server to name the active products to add. An empty answer
        // returns early, adding nothing and leaving the pending flags unchanged.
        if (materialType.Name == BestmixDomainType.ProductMaster.Name)
        {
            var activeProductForAddingArgument = new FunctionArgument()
                .WithIntList(materialIds);

            var apiFunction = ApiFunction.GetActiveProductIdsToAddToComposition;

            var response = (await ExecuteFunction(apiFunction, new Product(),
                activeProductForAddingArgument)).Result.Json.FromJson<List<int>>();

            if (response.IsNullOrEmpty())
            {
                return;
            }

            // Maps master id to product; ToDictionary throws if two returned products share a
            // master. Example: masters 3 and 4 picked, server returns product 21 of master 3, so
            // row 3 gets product 21 and row 4 gets the lookup for a missing key.
            var productsWithMasterId = ApiClient.ListObjectCache.Get<ListProduct>(response).ToDictionary(
                p => p.ProductMasterId);

            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialType.Name, materialId);
  
                if (_sharedState.SelectedMaterials.Any(x => x.MaterialTypedId == materialTypedId) == false)
                {
                    _sharedState.SelectedMaterials.Add(new BatchProcessingRecipeMaterialCostConstraintRow()
                        { MaterialId = materialId, MaterialTypeName = materialType.Name, ActiveProduct = productsWithMasterId.GetValueForKey(materialId)});
                }
            }
        }
        else
        {
            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialType.Name, materialId);
  
                if (_sharedState.SelectedMaterials.Any(x => x.MaterialTypedId == materialTypedId) == false)
                {
                    _sharedState.SelectedMaterials.Add(new BatchProcessingRecipeMaterialCostConstraintRow()
                        { MaterialId = materialId, MaterialTypeName = materialType.Name });
                }
            }
        }

        // Setting both flags makes the next activation of this or another page reload its data.
        _sharedState.HasPendingChanges = HasPendingChanges = true;
    }

    /// <summary>
    /// The columns show the material, site, customer and version of each row. Extended description
    /// and status start hidden, and status is added only when recipe statuses or statuses are
    /// enabled.
    /// </summary>
    private void CreateMaterialSelectionGridContext()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow>();
        var appSettings = new ApplicationSettings(ClientContext);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.Material.Code)
            .WithDecorator<BatchProcessingRecipeMaterialCostConstraintRow>(MaterialCodeDecorator)
            ;

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
            x => x.Material.DescriptionOrNoDescription);

       gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.Material.ExtendedDescriptionText)
            .WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_Site,
            x => x.Site.DescriptionOrNoDescription);

        gridContext.AddFieldLabel(BestmixToken.Field_Customer,
            x => x.Customer.DescriptionOrNoDescription);

        gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version,
            x => x.Version);

        if (appSettings is { UseRecipeStatuses: true } or { UseStatuses: true })
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status,
                    x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        // The remove entry is also bound to the Delete key, and its can-execute delegate always
        // returns true.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, CommandBuilder.Create(o =>
            {
                RemoveMaterials(MaterialsGridContext?.SelectedItems);
            }, key: Key.Delete), () => true)
        };
        gridContext.ShowEditorButtonsAlways = true;
        // The lambda reads the shared list on each call, so added or removed rows appear without
        // assigning a new item source.
        gridContext.DynamicItems = () => _sharedState.SelectedMaterials;

        MaterialsGridContext = gridContext;
    }

    /// <summary>
    /// Decorates the code cell with the row's image as an icon when the row has one; otherwise it
    /// returns an empty decoration.
    /// </summary>
    private NorrorelGridCellDecoration MaterialCodeDecorator(RowCellValue<BatchProcessingRecipeMaterialCostConstraintRow> constraintRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = constraintRow.CurrentRow;

        if (row.Image is not null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        }

        return decoration;
    }

    /// <summary>
    /// Asks for Yes/No confirmation first. Only on Yes are the selected rows removed, the grid
    /// selection cleared and both pending flags set.
    /// </summary>
    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> selection)
    {
        if (selection.Any())
        {
            if (DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                    BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark) ==
                true)
            {
                _sharedState.SelectedMaterials.RemoveRange(selection);
                MaterialsGridContext?.SelectedItems.Clear();
                _sharedState.HasPendingChanges = HasPendingChanges = true;
            }
        }
    }

    /// <summary>
    /// Clears old errors and passes only when at least one material row exists; the check is
    /// synchronous, so Task.FromResult wraps the result.
    /// </summary>
    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        if (_sharedState.SelectedMaterials.Any() == false)
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }

        return Task.FromResult(!Errors.Any());
    }
}
