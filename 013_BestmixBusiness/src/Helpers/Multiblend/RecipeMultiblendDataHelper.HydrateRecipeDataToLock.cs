/*
 * Loads product and recipe data for the given recipe ids through two API function calls, locks the
 * recipes and their recipe dimensions under the shared lock mode, caches what comes back, and then
 * works out the site, product and material id sets that it hands to HydrateRelatedMaterialData.
 * The lock on the requested recipes is started before the second call and awaited after it, so the
 * fetch and the lock overlap. A second lock round covers every fetched recipe and its dimension.
 * If the shared state then reports any conflicting lock group, the method stops before caching
 * anything. It reads and updates the shared _sharedState, _dimensionData and _formulaCache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Fetch failures raise NorrorelException; lock conflicts end the method early without an
    /// error.
    /// </summary>
    public async Task HydrateRecipeDataToLock(List<int> recipeIds)
    {
        var multiblendLockMode = _sharedState.MultiblendLockMode;
        var newSiteIds = new HashSet<int>();
        var newIngredientIds = new HashSet<int>();
        var addedSitelIds = new HashSet<int>();
        var addedSiteIds = new HashSet<int>();
        var donorSiteIds = new HashSet<int>();
        var donorProductIds = new HashSet<int>();
        var donorMaterialIds = new HashSet<int>();
        var addedContractIds = new HashSet<int>();

        // The ingredient pricelist is always included. The stock and contract stock pricelists are
        // added only when the project template flag is set and the id exists. The HashSet merges
        // repeated ids.
        var neededPricelistIds = new HashSet<int> { _dimensionData.IngredientPricelistId };
        if (_sharedState.ProjectTemplate?.ApplyStock == true && _dimensionData.StockPricelistId.HasValue)
            neededPricelistIds.Add(_dimensionData.StockPricelistId.Value);

        if (_sharedState.ProjectTemplate?.ApplyContractStock == true && _dimensionData.ContractStockPricelistId.HasValue)
            neededPricelistIds.Add(_dimensionData.ContractStockPricelistId.Value);

        if (_dimensionData.TransferPricelistId.HasValue)
            neededPricelistIds.Add(_dimensionData.TransferPricelistId.Value);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        // The mapped dimension id is worked out up front but is used only by the final
        // HydrateRelatedMaterialData call.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(_dimensionId);
        // These snapshots are taken before any recipe or product from this call is cached. The
        // later Except steps rely on this to separate what this call adds from what was already
        // there.
        var dataSiteIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).ToHashSet();
        var dataSiteIngredientIds = dataSiteIds.SelectMany(siteId => _formulaCache.IngredientIdsYieldedBy(siteId)).ToHashSet();
        var dataProductIds = _dimensionData.Formulas.Values.SelectMany(x => x.MaterialConstraints
            .Where(y => y.MaterialType.Name == BestmixDomainType.Recipe.Name)
            .Select(z => z.Id)
        ).ToHashSet();
        var dataMaterialRecipeIds = _dimensionData.Formulas.Values.SelectMany(x => x.MaterialConstraints
            .Where(y => y.MaterialType.Name == BestmixDomainType.Product.Name)
            .Select(z => z.Id)
        ).ToHashSet();
        var formulaIngredientIds = _formulaCache.IngredientsById.Keys.ToHashSet();

        List<int>? newSiteIdList = null;
        List<int>? parentProductSiteIds = null;

        // The timer covers both fetches, both lock rounds and the caching, but not the
        // related-data hydration after the block.
        using (var stopwatch = new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get recipe details"))
        {
            var productDataFunctionArg = new RecipeMultiblendGetProductDataForOptimizeArg(recipeIds, false);
            var productDataFunctionResult = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetProductDataForOptimize,
                _entity,
                productDataFunctionArg
            );
            if (!productDataFunctionResult.Success)
                throw new NorrorelException(NorrorelExceptionCode.Enums, productDataFunctionResult.ReasonFailure);
            var productDataResult = productDataFunctionResult.Result.Json
                .FromJson<RecipeMultiblendGetProductDataForOptimizeResult>();
            var parentProducts = productDataResult.Products;
            // These product ids feed the recipe-data call below and are also passed on as
            // parentProductSiteIds.
            parentProductSiteIds = parentProducts.Select(x => x.Id).ToList();
            var typedIdsToLock = new List<NorrorelTypedId>();
            HydrateRecipesToLock(
                typedIdsToLock,
                recipeIds?.Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id)),
                multiblendLockMode
            );
            // This task is deliberately not awaited yet, so the lock request runs while the recipe
            // data is fetched. It is awaited once the recipes have been converted.
            var lockParentRecipesTask = TryToLockTypedIds(typedIdsToLock);
            var recipeDataFunctionArg = new RecipeMultiblendGetRecipeDataForOptimizeArg(
                recipeIds,
                parentProductSiteIds,
                _dimensionId
            );
            var recipeDataFunctionResult = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetRecipeDataForOptimize,
                _entity,
                recipeDataFunctionArg
            );
            if (!recipeDataFunctionResult.Success)
                throw new NorrorelException(NorrorelExceptionCode.Enums, recipeDataFunctionResult.ReasonFailure);
            var recipeDataResult = recipeDataFunctionResult.Result.Json
                .FromJson<RecipeMultiblendGetRecipeDataForOptimizeResult>();
            var recipes = recipeDataResult.Recipes;
            // Every fetched recipe is marked as not being a main recipe before it is converted,
            // locked and cached.
            recipes.ForEach(x => { x.IsMainRecipe = false; });
            var listRecipesById = recipes.Select(ListRecipeFactory.CreateFromPoco).ToDictionary(y => y.Id);
            await lockParentRecipesTask;

            // The list is reused for the second lock round, so it is cleared first. That way only
            // the fetched recipes and their dimensions are sent.
            typedIdsToLock.Clear();
            HydrateDimensionData(_dimensionData, recipes, multiblendLockMode);
            HydrateRecipesToLock(
                typedIdsToLock,
                recipes.Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.Id)),
                multiblendLockMode
            );
            // Recipes without a RecipeDimensionId add no dimension lock.
            HydrateRecipeDimensionsToLock(
                typedIdsToLock,
                recipes.Where(x => x.RecipeDimensionId.HasValue).Select(x =>
                    NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, x.RecipeDimensionId.Value)),
                multiblendLockMode
            );
            await TryToLockTypedIds(typedIdsToLock);

            // On a conflict, nothing is cached, the ActiveProduct map is left unchanged and no
            // related material data is loaded.
            if (_sharedState.ConflictingLockGroups.Any())
                return;

            // Constraint syncing applies only to multi-dimension entities, and is skipped during
            // the initial load.
            if (_entity.IsMultiDimension && !_sharedState.DuringInitialLoad)
                await SyncConstraintsIfNeededAfterAddRecipes(recipes);
            // CacheComponent runs concurrently, once per recipe, with default ParallelOptions.
            Parallel.ForEach(recipes, new ParallelOptions(), CacheComponent);
            newSiteIdList = recipes.Select(x => x.Id).ToList();
            // Products returned by the recipe call are added to the parent products, so both sets
            // are cached together.
            parentProducts.AddRange(recipeDataResult.Products);
            var listProductsById = parentProducts.Select(ListProductFactory.CreateFromPoco)
                .ToDictionary(y => y.Id);
            Parallel.ForEach(parentProducts, new ParallelOptions(), CacheComponent);
            // TryAdd keeps any entry that already exists for a product master id.
            foreach (var keyValue in recipeDataResult.ActiveProductTypedIdByProductMasterId)
                _dimensionData.ActiveProductTypedIdByProductMasterId.TryAdd(keyValue.Key, keyValue.Value);

            addedSiteIds = newSiteIds.Union(dataSiteIds).ToHashSet();
            // This is read after the caching above, so it includes ingredients yielded by sites
            // cached in this call.
            addedSitelIds =
                addedSiteIds.SelectMany(siteId => _formulaCache.IngredientIdsYieldedBy(siteId)).ToHashSet();
            // Example: if addedSiteIds is {1,2,5} and dataSiteIds is {1,2}, then donorSiteIds is
            // {5}.
            donorSiteIds = addedSiteIds.Except(dataSiteIds).ToHashSet();
            // dataSiteIngredientIds was evaluated before the caching above, so it reflects the
            // cache as it was at that point.
            donorProductIds = addedSitelIds.Except(dataSiteIngredientIds).ToHashSet();
            donorMaterialIds = newIngredientIds.Except(formulaIngredientIds).ToHashSet();
        }

        // The contract ids are filled in here, before they are passed along with the other sets.
        HydrateAddedContractIds(addedContractIds);
        await HydrateRelatedMaterialData(
            mappedDimensionId,
            donorProductIds,
            formulaIngredientIds,
            dataProductIds,
            dataMaterialRecipeIds,
            neededPricelistIds,
            donorSiteIds,
            donorMaterialIds,
            addedSitelIds,
            addedSiteIds,
            newSiteIdList,
            parentProductSiteIds,
            addedContractIds
        );
    }
}
