/*
 * Pulls recipe and product data for the given recipe ids into the current dimension's formulas,
 * then loads the related material data for whatever was newly added. SynchronizeFormulaData first
 * snapshots the sites, constrained recipes and products, and ingredients already present. It then
 * fetches products and recipes through two business functions and locks the requested recipes,
 * plus new recipes and their recipe dimensions. Next it adds recipes and products as formulas in
 * parallel. Finally it computes site and ingredient deltas against the snapshot and hands them,
 * with declaration data and contract ids, to HydrateRelatedMaterialData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Reads and writes _sharedState and _dimensionData. If any conflicting lock group is recorded,
    /// it returns without adding formulas or loading declaration and related data.
    /// </summary>
    public async Task SynchronizeFormulaData(List<int> recipeIds)
    {
        // The sets are declared outside the timed block so the final calls after it can use them.
        var multiblendLockMode = _sharedState.MultiblendLockMode;
        var newSiteIds = new HashSet<int>();
        var newIngredientIds = new HashSet<int>();
        var allSiteWithParentIds = new HashSet<int>();
        var allSiteWithoutParentIds = new HashSet<int>();
        var addedSiteWithoutParentIds = new HashSet<int>();
        var addedSiteWithParentIds = new HashSet<int>();
        var addedIngredientIds = new HashSet<int>();
        var addedContractIds = new HashSet<int>();

        // The ingredient price list is always included. Stock and contract stock lists are added
        // only when the template flag is set and the id exists, and the transfer list whenever it
        // exists. For example, ApplyStock true with StockPricelistId 7 gives {ingredient list, 7};
        // the set drops a repeated id.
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

        // The mapped id is used only by the final HydrateRelatedMaterialData call.
        var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(_dimensionId);

        // Materialized now, before the parallel adds, so it holds only the sites of formulas that
        // existed beforehand.
        var orgAddedSiteIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).ToHashSet();
        // Lazy; each site stands for itself and its parent sites. Evaluated only at the Except
        // further down.
        var allSiteIdsAsParentArray =
            orgAddedSiteIds.SelectMany(siteId => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(siteId, true, true));

        // Recipe and product ids referenced by material constraints of existing formulas, told
        // apart by the constraint's type name.
        var allOrgIncludedRecipeIds = _dimensionData.Formulas.Values
            .SelectMany(x => x.MaterialConstraints.Where(y =>
                y.MaterialType.Name == BestmixDomainType.Recipe.Name).Select(z => z.Id)).ToHashSet();
        var allOrgIncludedProductIds = _dimensionData.Formulas.Values
            .SelectMany(x => x.MaterialConstraints.Where(y =>
                y.MaterialType.Name == BestmixDomainType.Product.Name).Select(z => z.Id)).ToHashSet();
        // Ingredient ids already cached; this is the baseline for addedIngredientIds.
        var orgIngredientIdArray = _formulaCache.IngredientsById.Keys.ToHashSet();

        // Assigned inside the block; any path that skips the assignment throws or returns before
        // the final calls.
        List<int> loadedRecipeIds = null;
        List<int> loadedProductIds = null;
        using (var timer = new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get recipe details")) {
            // Products are fetched first because their ids are passed to the recipe fetch.
            var getProductDataArg = new RecipeMultiblendGetProductDataForOptimizeArg(recipeIds, _sharedState.SideLoadHistoricalAnalysisForMainProducts);

            var getProductDataResponse = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetProductDataForOptimize, _entity, getProductDataArg);
            // A failed call throws with the response's reason; no formula has been added at this
            // point.
            if (!getProductDataResponse.Success) {
                throw new NorrorelException(NorrorelExceptionCode.Enums, getProductDataResponse.ReasonFailure);
            }
            var getProductDataResult = getProductDataResponse.Result.Json.FromJson<RecipeMultiblendGetProductDataForOptimizeResult>();
            var loadedRMProductModels = getProductDataResult.Products;

            loadedProductIds = loadedRMProductModels
                .Select(x => x.Id).ToList();

            var typedIds = new List<NorrorelTypedId>();
            HydrateRecipesToLock(typedIds, recipeIds?.Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id)), multiblendLockMode);
            // The lock task is started without awaiting, so the recipe fetch overlaps with
            // locking; it is awaited after the list recipes are read.
            var lockRecipesTask = TryToLockTypedIds(typedIds);

            var arg = new RecipeMultiblendGetRecipeDataForOptimizeArg(recipeIds, loadedProductIds, _dimensionId);

            var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetRecipeDataForOptimize, _entity, arg);
            if (!response.Success) {
                throw new NorrorelException(NorrorelExceptionCode.Enums, response.ReasonFailure);
            }
            var result = response.Result.Json.FromJson<RecipeMultiblendGetRecipeDataForOptimizeResult>();
            var loadedRecipeModels = result.Recipes;

            // Keyed by id for ParallelAddRecipe; ToDictionary requires the loaded recipe ids to be
            // unique.
            var listRecipesById = _businessServices.ListObjectCache.Get<ListRecipe>(loadedRecipeModels.Select(x => x.Id)).ToDictionary(y => y.Id);

            await lockRecipesTask;

            // The list is reused for the second lock round, which covers only recipes not yet in
            // the dimension.
            typedIds.Clear();
            // Lazy query evaluated against the dimension's formulas each time it is enumerated. It
            // must be consumed before the Parallel.ForEach below adds the loaded recipes, or it
            // would yield nothing.
            var newRecipeModels = result.Recipes.Where(x => !_dimensionData.Formulas.ContainsKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.Id)));
            HydrateDimensionData(_dimensionData, newRecipeModels, multiblendLockMode);
            HydrateRecipesToLock(typedIds, newRecipeModels.Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.Id)), multiblendLockMode);
            // Recipe dimensions are locked only for new recipes that carry a RecipeDimensionId.
            HydrateRecipeDimensionsToLock(typedIds, newRecipeModels.Where(x => x.RecipeDimensionId.HasValue).Select(x => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, x.RecipeDimensionId.Value)), multiblendLockMode);
            await TryToLockTypedIds(typedIds);

            // The conflict is reported only through shared state; nothing further is loaded.
            if (_sharedState.ConflictingLockGroups.Any()) return;

            // Constraints are synced only for multi-dimension entities outside the initial load.
            if (_entity.IsMultiDimension && _sharedState.DuringInitialLoad == false) {
                await SyncConstraintsIfNeededAfterAddRecipes(loadedRecipeModels);
            }

            // Each recipe becomes a formula of the dimension (a recipe already there keeps its
            // formula); its site and ingredient ids are collected into newSiteIds and
            // newIngredientIds, which the deltas further down depend on.
            Parallel.ForEach(loadedRecipeModels, new ParallelOptions(), recipeRowModel =>
                ParallelAddRecipe(recipeRowModel, _dimensionData, listRecipesById, newSiteIds, newIngredientIds, _sharedState.ExternalConstraintsById, _entity));

            loadedRecipeIds = loadedRecipeModels.Select(x => x.Id).ToList();

            // Products returned with the recipes are appended to the directly loaded ones. Product
            // ids must be unique across both lists, since the dictionary below rejects duplicates.
            loadedRMProductModels.AddRange(result.Products);
            var listProductsById = loadedRMProductModels.Select(x => _businessServices.ListObjectCache.Get<ListProduct>(x.Id))
                .ToDictionary(y => y.Id);
            Parallel.ForEach(loadedRMProductModels, new ParallelOptions(), productRowModel =>
                ParallelAddProduct(productRowModel, _dimensionData, listProductsById, newSiteIds, newIngredientIds, _sharedState.ExternalConstraintsById, _entity));

            foreach (var keyValuePair in result.ActiveProductTypedIdByProductMasterId)
            {
                // TryAdd keeps any mapping already held for a product master id; incoming entries
                // only fill gaps.
                _dimensionData.ActiveProductTypedIdByProductMasterId.TryAdd(keyValuePair.Key, keyValuePair.Value);
            }

            // Example: existing sites {1}, new {1, 2}, where site 2's parent is 3. Then
            // all-without-parent is {1, 2} and added-without-parent is {2}. Added-with-parent is
            // {2, 3} minus any site in site 1's chain.
            allSiteWithoutParentIds = newSiteIds.Union(orgAddedSiteIds).ToHashSet();
            // Same expansion as the snapshot: each site maps to itself and its parent sites.
            allSiteWithParentIds = allSiteWithoutParentIds.SelectMany(siteId => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(siteId, true, true)).ToHashSet();
            addedSiteWithoutParentIds = allSiteWithoutParentIds.Except(orgAddedSiteIds).ToHashSet();
            addedSiteWithParentIds = allSiteWithParentIds.Except(allSiteIdsAsParentArray).ToHashSet();
            // Ingredients that the adds collected but that were not cached before the load.
            addedIngredientIds = newIngredientIds.Except(orgIngredientIdArray).ToHashSet();
        }
        // Uses the requested recipe ids, looked up among the dimension's formulas.
        await GetDeclarationData(recipeIds);
        // Fills addedContractIds, which the next call receives.
        HydrateAddedContractIds(addedContractIds);
        // Receives both the deltas and the totals, together with the loaded recipe and product
        // ids.
        await HydrateRelatedMaterialData(mappedDimensionId, addedSiteWithParentIds, orgIngredientIdArray,
            allOrgIncludedRecipeIds, allOrgIncludedProductIds, priceListIds, addedSiteWithoutParentIds,
            addedIngredientIds, allSiteWithParentIds, allSiteWithoutParentIds, loadedRecipeIds, loadedProductIds, addedContractIds);
    }

    /// <summary>
    /// Loads the declaration sets and layout components the given recipes' ingredient-list
    /// settings use, keeping what the shared state already holds.
    /// </summary>
    private async Task GetDeclarationData(List<int> recipeIds)
    {
        // Requested recipes with no formula are skipped, and a null settings list counts as empty.
        var listIngredientsSettingValues = recipeIds
            .Select(recipeId => _dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId)))
            .Where(formula => formula != null)
            .SelectMany(formula => formula.ListIngredientsSettingValuesForOptimization() ?? [])
            .ToList();
        var globalFormulaRelatedData = _sharedState.GlobalFormulaRelatedData;
        // The global formula related data's declaration and layout dictionaries are passed in
        // directly.
        await new DeclarationOptimizationHelper(_businessServices).UpdateDeclarationData(listIngredientsSettingValues,
            globalFormulaRelatedData.DeclarationIngredientsByIdByDeclarationSetId, globalFormulaRelatedData.DeclarationCategoriesByIdByDeclarationSetId,
            globalFormulaRelatedData.DeclarationSetsById, globalFormulaRelatedData.LayoutComponentsById);
    }
}
