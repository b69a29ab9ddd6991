// SynchronizeFormulaData as the first commit has it (from RecipeMultiblendDataHelper.SynchronizeFormulaData.cs): built on members that exist nowhere in
// the tree (ActiveRecipeMasterId, DisplayedSiteParentIds, ListProductsById, ListRecipesById, RecipeIdsByActiveRecipeMaster ...);
// RecipeMultiblendDataHelper.SynchronizeFormulaData.cs holds the version that builds.
// QueryContracts as the first commit has it (from RecipeMultiblendDataHelper.ContractQueries.cs): built on contract-row members that exist
// nowhere in the tree (ConstraintOrValue, ConstraintQuantityId, ConstraintQuantityValue, ConstraintTypeId, ContractNo, Contractor,
// Deliverer ...); RecipeMultiblendDataHelper.ContractQueries.cs holds the version that builds.
// GetRecipeDataForOptimize, HydrateAddedContractIds and HydrateRelatedMaterialData of another generation of
// RecipeMultiblendDataHelper, kept here unchanged from RecipeMultiblendDataHelper.cs: built on names that exist nowhere in the tree
// (AllSiteWithParentIds, AllSiteWithoutParentIds, DefaultValues, ObjectIdComparer, OrgContractIds, HasRecipeIdsWithOnlyFamily,
// ConsolidatedStaticMaterialConstraintIds, EffectiveConcentrateRatioAnalysisPointIds ...). RecipeMultiblendDataHelper.cs holds the
// versions that build. This file is left out of the build.
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums.SimpleEnums;
using Norrorel.Framework.Business.Configurations;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DBCommands.CommandsForTable;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Collects recipe, product, site, ingredient and contract data for a multiblend optimization into
/// _dimensionData, _sharedState and _formulaCache, and locks the recipes and recipe dimensions it
/// loads.
/// </summary>
public class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Adds recipes that are not yet in _dimensionData.RecipeDataRows. It extends the dimension
    /// orders with them, loads the recipes and builds row models, syncs constraints, appends the
    /// rows, hydrates dimension data and locks the new typed ids in one batch. It then loads
    /// related material data, updates sites in shared state and finishes with
    /// HydrateAddedContractIds. If every requested id is already hydrated, it returns without doing
    /// anything.
    /// </summary>
    public async Task GetRecipeDataForOptimize(List<int> recipeIds)
    {
        var overallHydratedRecipeIds = _dimensionData.RecipeDataRows.Select(x => x.Id).ToHashSet();
        // Except also drops duplicates. For example, recipeIds [5,7,7,9] with hydrated ids {7}
        // gives [5,9].
        var newRecipeIdsToHydrate = recipeIds.Except(overallHydratedRecipeIds, DefaultValues.ObjectIdComparer).ToList();

        if (!newRecipeIdsToHydrate.Any())
        {
            return;
        }

        // Dimension orders are extended only when the entity uses any.
        if (_entity.UsedDimensionOrders.Count > 0)
        {
            var dimensionIdsForUnhydratedRecipeIds = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId
                .Where(x => newRecipeIdsToHydrate.Contains(x.Key)).SelectMany(x => x.Value).ToHashSet();
            // Adds every dimension id that has an order index, so those dimensions receive the new
            // recipes even when they have no link to them.
            var dimensionIdsToExtendWith = dimensionIdsForUnhydratedRecipeIds.Concat(_sharedState.GlobalFormulaRelatedData.OrderIndexForDimensionId.Keys).ToHashSet();
            var dimensionsToExtend = _entity.UsedDimensionOrders.IntersectBy(dimensionIdsToExtendWith, x => x.DimensionId).ToList();

            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);

            foreach (var dimension in dimensionsToExtend)
            {
                // Every new recipe id is appended to each selected dimension. Re-sorting right
                // after the append keeps the dimension's recipe list in order.
                dimension.RecipeIds.AddRange(newRecipeIdsToHydrate);
                dimensionHelper.SortRecipeIdsByOrder(dimension);
            }
        }

        // Only the ids that are not yet hydrated are fetched.
        var unhydratedRecipes = await _sharedState.GlobalFormulaRelatedData.GetRecipes(newRecipeIdsToHydrate);

        var recipeRowModels = RecipeMultiblendRecipeDataGetRowModel.Create(unhydratedRecipes, _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId,
            RecipeMultiblendRecipeDataCreateSource.RecipeDescriptionFromOptimizable);
        // Constraints are synced before the new rows join RecipeDataRows.
        await SyncConstraintsIfNeededAfterAddRecipes(recipeRowModels);
        _dimensionData.RecipeDataRows.AddRange(recipeRowModels);

        // One list collects both the recipe ids and the recipe-dimension ids, so they are locked
        // in a single TryToLockTypedIds call.
        var typedIdsToLock = new List<NorrorelTypedId>();
        HydrateDimensionData(_dimensionData, recipeRowModels, _entity.MultiblendLockMode);

        var recipesTypedIdsEnumerable = recipeRowModels.Select(x => x.TypedId);
        HydrateRecipesToLock(typedIdsToLock, recipesTypedIdsEnumerable, _entity.MultiblendLockMode);

        // Rows with a null RecipeDimensionId add no recipe-dimension lock.
        var recipeDimensionTypedIdsEnumerable = recipeRowModels.Where(x => x.RecipeDimensionId != null).Select(x => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, x.RecipeDimensionId));
        HydrateRecipeDimensionsToLock(typedIdsToLock, recipeDimensionTypedIdsEnumerable, _entity.MultiblendLockMode);

        await TryToLockTypedIds(typedIdsToLock);

        // Taken from the recipes actually returned, which may be fewer than the ids requested.
        var loadedRecipeIds = unhydratedRecipes.Select(x => x.Id).ToList();

        _dimensionData.HasRecipeIdsWithOnlyFamily = true;
        // Family-only recipe ids are removed before material hydration and the site updates.
        // List.Remove drops only the first occurrence of each id.
        _dimensionData.RecipeIdsWithOnlyFamily.ForEach(x => loadedRecipeIds.Remove(x));

        // These start empty and are handed to HydrateRelatedMaterialData. addedContractIds then
        // goes to HydrateAddedContractIds.
        var addedIngredientIds = new HashSet<int>();
        var addedSiteWithParentIds = new HashSet<int>();
        var addedSiteWithoutParentIds = new HashSet<int>();
        var orgIncludedRecipeIds = new HashSet<int>();
        var addedContractIds = new HashSet<int>();
        var orgIncludedProductIds = new HashSet<int>();
        var priceListIds = new HashSet<int>();

        // ToHashSet builds new sets from the shared-state site lists. These sets are passed on to
        // HydrateRelatedMaterialData and then decide whether the site updates below run.
        var allSiteWithParentIds = _sharedState.AllSiteWithParentIds.ToHashSet();
        var allSiteWithoutParentIds = _sharedState.AllSiteWithoutParentIds.ToHashSet();

        await HydrateRelatedMaterialData(_dimensionData.RecipeDimensionId, addedSiteWithParentIds, _formulaCache.OrgIngredientIds, orgIncludedRecipeIds,
            orgIncludedProductIds, priceListIds, addedSiteWithoutParentIds, addedIngredientIds, allSiteWithParentIds, allSiteWithoutParentIds, loadedRecipeIds, _formulaCache.RecipeProductIds, addedContractIds);

        //------------------------------------------------------------------------------------------------
        // Update formula cache
        //------------------------------------------------------------------------------------------------
        if (allSiteWithParentIds.Any())
        {
            // Sites are updated only for non-empty sets, and against loadedRecipeIds after the
            // family-only ids were removed.
            await _sharedState.UpdateSitesWithParent(allSiteWithParentIds, loadedRecipeIds);
        }
        if (allSiteWithoutParentIds.Any())
        {
            await _sharedState.UpdateSitesWithoutParent(allSiteWithoutParentIds, loadedRecipeIds);
        }

        HydrateAddedContractIds(addedContractIds);
    }

    /// <summary>
    /// Runs only when the project template exists and its ApplyContract flag is true. It appends to
    /// _formulaCache.OrgContractIds the ids of the entity's contract material constraints that are
    /// not yet keys of MultiblendContractsById. For example, constraint ids [3,4,4] with existing
    /// {4} append [3].
    /// </summary>
    private void HydrateAddedContractIds(HashSet<int> addedContractIds)
    {
        if (_sharedState.ProjectTemplate?.ApplyContract ?? false)
        {
            var existingContractIds = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById.Keys;
            var contractIdsForMaterialConstraints = _entity.ContractMaterialConstraints.Select(x => x.Id);
            _formulaCache.OrgContractIds.AddRange(contractIdsForMaterialConstraints.Except(existingContractIds, DefaultValues.ObjectIdComparer));
        }
    }

    /// <summary>
    /// Does work only when mappedDimensionId is null or 0. It calls GetRecipeComponentsDataFromData
    /// and copies the price list entry id and the direct-link flag from the response into the
    /// product entry parameters. It then updates products with ingredients, merges
    /// addedIngredientIds into ConsolidatedStaticMaterialConstraintIds, and updates the sites that
    /// were added but are not already in the matching all-site set.
    /// </summary>
    private async Task HydrateRelatedMaterialData(int? mappedDimensionId, HashSet<int> addedSiteWithParentIds, HashSet<int> orgIngredientIds, HashSet<int> orgIncludedRecipeIds,
        HashSet<int> orgIncludedProductIds, HashSet<int> priceListIds, HashSet<int> addedSiteWithoutParentIds, HashSet<int> addedIngredientIds,
        HashSet<int> allSiteWithParentIds, HashSet<int> allSiteWithoutParentIds, List<int> loadedRecipeIds, List<int> loadedProductIds, HashSet<int> addedContractIds)
    {
        // GetValueOrDefault turns null into 0, so null and 0 take the same path. Any other value
        // skips the whole method.
        if (mappedDimensionId.GetValueOrDefault() == 0)
        {
            var recipeComponentsDataEntry = await _businessServices.ExecuteFunction(
                Domain.ApiFunctions.ApiFunction.GetRecipeComponentsDataFromData, new Domain.DomainObjects.User(),
                new Domain.FunctionArguments.Multiblend.GetRecipeComponentsDataFromDataArgs(_formulaCache.OrgIngredientIds, _sharedState.AllSiteWithParentIds,
                    orgIncludedRecipeIds, orgIncludedProductIds, _sharedState.ProductEntryParameters.EffectiveConcentrateRatioAnalysisPointId,
                    _sharedState.ProductEntryParameters.IncludePriceData, priceListIds, _sharedState.AllSiteWithoutParentIds, addedIngredientIds, orgIngredientIds,
                    allSiteWithParentIds, allSiteWithoutParentIds, _formulaCache.OrgContractIds, _sharedState.ProductEntryParameters.UseDirectMaterialLink));
            var recipeComponentsDataResponse = JsonExtensions.FromJson<Domain.FunctionArguments.Multiblend.GetRecipeComponentsDataFromDataResponse>(recipeComponentsDataEntry.Result.Json);
            // These response values overwrite the shared product entry parameters, which are then
            // read by later calls.
            _sharedState.ProductEntryParameters.PriceListEntryId = recipeComponentsDataResponse.PriceListEntryId;
            _sharedState.ProductEntryParameters.UseDirectMaterialLink = recipeComponentsDataResponse.UseDirectMaterialLink;
            await _formulaCache.UpdateProductsWithIngredients(_formulaCache.OrgIngredientIds, loadedRecipeIds, loadedProductIds);
            // Added ingredient ids become static material constraint ids only after the API call
            // has run with them.
            _sharedState.GlobalFormulaRelatedData.ConsolidatedStaticMaterialConstraintIds.UnionWith(addedIngredientIds);

            // ExceptWith changes the caller's set in place. For example, added {1,2} with all
            // {2,3} leaves {1}, so only site 1 is updated.
            addedSiteWithParentIds.ExceptWith(allSiteWithParentIds);
            await _formulaCache.UpdateSitesWithParent(addedSiteWithParentIds, loadedRecipeIds);
            addedSiteWithoutParentIds.ExceptWith(allSiteWithoutParentIds);
            await _formulaCache.UpdateSitesWithoutParent(addedSiteWithoutParentIds, loadedRecipeIds);
        }
    }

        /// <summary>
        /// Runs only when ApplyContract is true, the MultiblendSilver feature is granted and at
        /// least one contract id was added. It fetches contract rows through the API, builds a
        /// Contract for each row in parallel, computes visual quantities and constraints over all
        /// of them, and then writes them into the caller's dictionary.
        /// </summary>
        public async Task QueryContracts(HashSet<int> addedContractIds, Dictionary<int, Contract> multiblendContractsById)
        {
            if (_sharedState.ProjectTemplate?.ApplyContract == true
                && _businessServices.Context.Permissions.HasFeature((Norrorel.Framework.NorrorelEnums.NorrorelFeature)Bestmix.Domain.NorrorelEnums.BestmixFeature.MultiblendSilver)
                && addedContractIds.Any())
            {
                var arg = new RecipeMultiblendGetContractForOptimizeArg(addedContractIds.ToList());
                var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetContractForOptimize, _entity, arg);

                // A failed call throws a NorrorelException carrying the response's ReasonFailure,
                // so no contracts are written.
                if (!response.Success)
                    throw new Norrorel.Framework.Exceptions.NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);

                var responseResult = response.Result.Json.FromJson<RecipeMultiblendGetContractForOptimizeResult>();

                if (responseResult.Contracts.Any())
                {
                    // List objects come from the list object cache for exactly the returned ids.
                    // ToDictionary throws on a duplicate Id.
                    var listContractById = _businessServices.ListObjectCache.Get<ListContract>(responseResult.Contracts.Select(x => x.Id)).ToDictionary(x => x.Id);

                    var contractsById = new ConcurrentDictionary<int, Contract>();
                    // The body runs on several threads, so it writes only to the
                    // ConcurrentDictionary. Constraint, price, date and title fields come from the
                    // response row; contractor, product, quantity, price and currency come from
                    // the cached list object.
                    Parallel.ForEach(responseResult.Contracts, new ParallelOptions(), rcc =>
                    {
                        var multiblendContract = new Contract();
                        multiblendContract.Id = rcc.Id;
                        multiblendContract.Var = rcc.Var;
                        multiblendContract.ConstraintOrValue = rcc.ConstraintOrValue;
                        multiblendContract.MinMax = rcc.MinMax;
                        multiblendContract.ConstraintQuantityId = rcc.ConstraintQuantityId;
                        multiblendContract.ConstraintQuantityValue = rcc.ConstraintQuantityValue;
                        multiblendContract.ConstraintTypeId = rcc.ConstraintTypeId;
                        multiblendContract.ConstraintValue = rcc.ConstraintValue;
                        multiblendContract.ContractType = rcc.ContractType;
                        multiblendContract.Date = rcc.Date;
                        multiblendContract.PriceQuantityId = rcc.PriceQuantityId;
                        multiblendContract.PriceQuantityValue = rcc.PriceQuantityValue;
                        multiblendContract.PriceValue = rcc.PriceValue;
                        multiblendContract.HideInOutput = rcc.HideInOutput;
                        multiblendContract.Title = rcc.Title;

                        // The indexer throws KeyNotFoundException when the cache has no list
                        // object for an id. Inside Parallel.ForEach that surfaces as an
                        // AggregateException.
                        var listObject = listContractById[rcc.Id];

                        multiblendContract.Contractor = listObject.Contractor;
                        multiblendContract.Product = listObject.Product;
                        multiblendContract.Deliverer = listObject.Deliverer;
                        multiblendContract.SalesUnit = listObject.SalesUnit;
                        multiblendContract.Code = listObject.Code;
                        multiblendContract.ExternalId = listObject.ExternalId;
                        multiblendContract.ContractNo = listObject.ContractNo;
                        multiblendContract.QuantityUnit = listObject.QuantityUnit;
                        multiblendContract.QuantitySelection = listObject.QuantitySelection;
                        multiblendContract.TakenByGroup = listObject.TakenByGroup;
                        multiblendContract.TakenByLane = listObject.TakenByLane;
                        multiblendContract.TakenByRecipe = listObject.TakenByRecipe;
                        multiblendContract.Quantity = listObject.Quantity;
                        multiblendContract.Unit = listObject.Unit;
                        multiblendContract.Price = listObject.Price;
                        multiblendContract.Currency = listObject.Currency;
                        multiblendContract.ForeignCurrencyPrice = listObject.ForeignCurrencyPrice;
                        // The indexer overwrites, so if an id appears twice, which row wins
                        // depends on thread timing.
                        contractsById[multiblendContract.Id] = multiblendContract;
                    });

                    // The converter is built once after every contract exists, and both visual
                    // calculations run over the whole set.
                    var unitConverterHelper = await UnitConverterFactory.BuildUnitConverter(_businessServices);

                    var multiblendContracts = contractsById.Values;
                    ContractQuantityHelper.CalculateVisualQuantities(unitConverterHelper, _businessServices.WorkingDataSet, multiblendContracts);
                    ContractConstraintHelper.CalculateVisualConstraints(unitConverterHelper, _businessServices.WorkingDataSet, multiblendContracts);

                    foreach (var multiblendContract in multiblendContracts)
                    {
                        // The indexer overwrites entries that already exist, whereas Add would
                        // throw on them.
                        multiblendContractsById[multiblendContract.Id] = multiblendContract;
                    }
                }
            }
        }

    /// <summary>
    /// Records the current formulas' sites, included recipes and products, and known ingredients as
    /// a baseline. Inside a timed block it loads products and then recipes through the API, locks
    /// them, and fills the list caches; from the new site and ingredient ids it derives the added
    /// and all-site sets. Afterwards it loads declaration data, contract ids and related material
    /// data. If locking leaves conflicting lock groups, it returns before filling the caches.
    /// </summary>
    public async Task SynchronizeFormulaData(List<int> recipeIds)
    {
        var multiblendLockMode = _sharedState.MultiblendLockMode;
        var newSiteIds = new HashSet<int>();
        var newIngredientIds = new HashSet<int>();
        var allSiteWithParentIds = new HashSet<int>();
        var allSiteWithoutParentIds = new HashSet<int>();
        var addedSiteWithoutParentIds = new HashSet<int>();
        var addedSiteWithParentIds = new HashSet<int>();
        var addedIngredientIds = new HashSet<int>();
        var addedContractIds = new HashSet<int>();

        // The ingredient price list is always included. The stock, contract stock and transfer
        // price lists are added only when their ids are set, and stock and contract stock only
        // when the template also enables them.
        var priceListIds = new HashSet<int> { _dimensionData.IngredientPricelistId };
        if (_sharedState.ProjectTemplate?.ApplyStock == true &&
            _dimensionData.StockPricelistId.HasValue)
        {
            priceListIds.Add(_dimensionData.StockPricelistId.Value);
        }
        if (_sharedState.ProjectTemplate?.ApplyContractStock == true &&
            _dimensionData.ContractStockPricelistId.HasValue)
        {
            priceListIds.Add(_dimensionData.ContractStockPricelistId.Value);
        }
        if (_dimensionData.TransferPricelistId.HasValue)
        {
            priceListIds.Add(_dimensionData.TransferPricelistId.Value);
        }

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        // The mapped id later decides whether HydrateRelatedMaterialData does anything.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(_dimensionId);

        // Site ids of the current formulas serve as the baseline for working out which sites are
        // new.
        var orgAddedSiteIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).ToHashSet();
        // Each site expands to the ids DisplayedSiteParentIds lists for it, or to itself when it
        // has no entry. This query is deferred and is first evaluated in the Except further down.
        var allSiteIdsAsParentArray =
            orgAddedSiteIds.SelectMany(siteId => _sharedState.DisplayedSiteParentIds.GetValueOrDefault(siteId) ?? [siteId]);

        // Ids of Recipe-typed material constraints across all formulas; the next query does the
        // same for Product.
        var allOrgIncludedRecipeIds = _dimensionData.Formulas.Values
            .SelectMany(x => x.MaterialConstraints.Where(y =>
                y.MaterialType.Name == BestmixDomainType.Recipe.Name).Select(z => z.Id)).ToHashSet();
        var allOrgIncludedProductIds = _dimensionData.Formulas.Values
            .SelectMany(x => x.MaterialConstraints.Where(y =>
                y.MaterialType.Name == BestmixDomainType.Product.Name).Select(z => z.Id)).ToHashSet();
        // Snapshot of the ingredient ids already cached, taken before loading, so newly met
        // ingredients can be told apart.
        var orgIngredientIdArray = _formulaCache.IngredientsById.Keys.ToHashSet();

        List<int> loadedRecipeIds = null;
        List<int> loadedProductIds = null;
        using (var timer = new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get recipe details")) {
            // Products are loaded first because the recipe query below needs their ids.
            var getProductDataArg = new RecipeMultiblendGetProductDataForOptimizeArg(recipeIds, _sharedState.SideLoadHistoricalAnalysisForMainProducts);

            var getProductDataResponse = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetProductDataForOptimize, _entity, getProductDataArg);
            if (!getProductDataResponse.Success) {
                throw new NorrorelException(NorrorelExceptionCode.Enums, getProductDataResponse.ReasonFailure);
            }
            var getProductDataResult = getProductDataResponse.Result.Json.FromJson<RecipeMultiblendGetProductDataForOptimizeResult>();
            var loadedRMProductModels = getProductDataResult.Products;

            loadedProductIds = loadedRMProductModels
                .Select(x => x.Id).ToList();

            var typedIds = new List<NorrorelTypedId>();
            // The lock for the requested recipes is started but not awaited; it is awaited only
            // after the recipe data is loaded and converted, so locking and loading overlap.
            HydrateRecipesToLock(typedIds, recipeIds?.Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id)), multiblendLockMode);
            var lockRecipesTask = TryToLockTypedIds(typedIds);

            var arg = new RecipeMultiblendGetRecipeDataForOptimizeArg(recipeIds, loadedProductIds, _dimensionId);

            var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetRecipeDataForOptimize, _entity, arg);
            if (!response.Success) {
                throw new NorrorelException(NorrorelExceptionCode.Enums, response.ReasonFailure);
            }
            var result = response.Result.Json.FromJson<RecipeMultiblendGetRecipeDataForOptimizeResult>();
            var loadedRecipeModels = result.Recipes;

            // ToListRecipe receives newSiteIds and newIngredientIds, which are read at the end of
            // the block to derive the added sets. ToDictionary throws on a duplicate recipe Id.
            var listRecipesById = loadedRecipeModels.Select(x => _dimensionData.ToListRecipe(x, newSiteIds, newIngredientIds)).ToDictionary(y => y.Id);

            await lockRecipesTask;

            // The same list is cleared and reused for the second lock round.
            typedIds.Clear();
            // This query is deferred and runs again for each of the three calls below. It picks
            // recipes not yet in ListRecipesById, which the parallel loop further down fills.
            var newRecipeModels = result.Recipes.Where(x => !_dimensionData.ListRecipesById.ContainsKey(x.Id));
            HydrateDimensionData(_dimensionData, newRecipeModels, multiblendLockMode);
            HydrateRecipesToLock(typedIds, newRecipeModels.Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.Id)), multiblendLockMode);
            HydrateRecipeDimensionsToLock(typedIds, newRecipeModels.Where(x => x.RecipeDimensionId.HasValue).Select(x => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, x.RecipeDimensionId.Value)), multiblendLockMode);
            await TryToLockTypedIds(typedIds);

            // On conflicting locks the method stops before any cache is filled and skips
            // declaration, contract and material loading.
            if (_sharedState.ConflictingLockGroups.Any()) return;

            // Constraints are synced only for multi-dimension entities, and not during the initial
            // load.
            if (_entity.IsMultiDimension && _sharedState.DuringInitialLoad == false) {
                await SyncConstraintsIfNeededAfterAddRecipes(loadedRecipeModels);
            }

            Parallel.ForEach(loadedRecipeModels, new ParallelOptions(), recipeRowModel =>
            {
                // The master-id mapping is added only when the recipe itself is newly added.
                // TryAdd keeps an existing master mapping.
                if (_dimensionData.ListRecipesById.TryAdd(recipeRowModel.Id, listRecipesById[recipeRowModel.Id]))
                {
                    _dimensionData.RecipeIdsByActiveRecipeMasterIds.TryAdd(recipeRowModel.ActiveRecipeMasterId, recipeRowModel.Id);
                }
            });

            loadedRecipeIds = loadedRecipeModels.Select(x => x.Id).ToList();

            // Products returned by the recipe query join those from the product query before both
            // are converted and added.
            loadedRMProductModels.AddRange(result.Products);
            var listProductsById = loadedRMProductModels.Select(x => _dimensionData.ToListProduct(x, newSiteIds, newIngredientIds))
                .ToDictionary(y => y.Id);
            Parallel.ForEach(loadedRMProductModels, new ParallelOptions(), productRowModel =>
            {
                _dimensionData.ListProductsById.TryAdd(productRowModel.Id, listProductsById[productRowModel.Id]);
            });

            // TryAdd keeps entries that already exist for a product master id.
            foreach (var keyValuePair in result.ActiveProductTypedIdByProductMasterId)
            {
                _dimensionData.ActiveProductTypedIdByProductMasterId.TryAdd(keyValuePair.Key, keyValuePair.Value);
            }

            // For example, baseline sites {10} and new sites {10,20} give all {10,20} and added
            // {20}. If 20 maps to [2,20] and 10 has no entry, the with-parent sets become all
            // {10,2,20} and added {2,20}.
            allSiteWithoutParentIds = newSiteIds.Union(orgAddedSiteIds).ToHashSet();
            allSiteWithParentIds = allSiteWithoutParentIds.SelectMany(siteId => _sharedState.DisplayedSiteParentIds.GetValueOrDefault(siteId) ?? [siteId]).ToHashSet();
            addedSiteWithoutParentIds = allSiteWithoutParentIds.Except(orgAddedSiteIds).ToHashSet();
            addedSiteWithParentIds = allSiteWithParentIds.Except(allSiteIdsAsParentArray).ToHashSet();
            // Only ingredients that were not cached before the load count as added.
            addedIngredientIds = newIngredientIds.Except(orgIngredientIdArray).ToHashSet();
        }
        // These run after the timed block: declaration data for the requested recipes, then
        // contract ids, then related material data from the derived sets.
        await GetDeclarationData(recipeIds);
        HydrateAddedContractIds(addedContractIds);
        await HydrateRelatedMaterialData(mappedDimensionId, addedSiteWithParentIds, orgIngredientIdArray,
            allOrgIncludedRecipeIds, allOrgIncludedProductIds, priceListIds, addedSiteWithoutParentIds,
            addedIngredientIds, allSiteWithParentIds, allSiteWithoutParentIds, loadedRecipeIds, loadedProductIds, addedContractIds);
    }
}
