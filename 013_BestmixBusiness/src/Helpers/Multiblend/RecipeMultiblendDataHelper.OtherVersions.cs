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

public class RecipeMultiblendDataHelper
{
    public async Task GetRecipeDataForOptimize(List<int> recipeIds)
    {
        var overallHydratedRecipeIds = _dimensionData.RecipeDataRows.Select(x => x.Id).ToHashSet();
        // Only recipes not yet in this dimension's rows are loaded. This makes a repeated call
        // with the same ids return early without doing any work.
        var newRecipeIdsToHydrate = recipeIds.Except(overallHydratedRecipeIds, DefaultValues.ObjectIdComparer).ToList();

        if (!newRecipeIdsToHydrate.Any())
        {
            return;
        }

        // Each used dimension that this recipe set belongs to, or that has an order index, gets
        // the new recipe ids appended. It is then re-sorted so the recipes keep their defined
        // order.
        if (_entity.UsedDimensionOrders.Count > 0)
        {
            var dimensionIdsForUnhydratedRecipeIds = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId
                .Where(x => newRecipeIdsToHydrate.Contains(x.Key)).SelectMany(x => x.Value).ToHashSet();
            var dimensionIdsToExtendWith = dimensionIdsForUnhydratedRecipeIds.Concat(_sharedState.GlobalFormulaRelatedData.OrderIndexForDimensionId.Keys).ToHashSet();
            var dimensionsToExtend = _entity.UsedDimensionOrders.IntersectBy(dimensionIdsToExtendWith, x => x.DimensionId).ToList();

            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);

            foreach (var dimension in dimensionsToExtend)
            {
                dimension.RecipeIds.AddRange(newRecipeIdsToHydrate);
                dimensionHelper.SortRecipeIdsByOrder(dimension);
            }
        }

        var unhydratedRecipes = await _sharedState.GlobalFormulaRelatedData.GetRecipes(newRecipeIdsToHydrate);

        var recipeRowModels = RecipeMultiblendRecipeDataGetRowModel.Create(unhydratedRecipes, _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId,
            RecipeMultiblendRecipeDataCreateSource.RecipeDescriptionFromOptimizable);
        // The sync must run before the rows are added to the dimension data, so that the rows
        // stored there already carry the copied constraints.
        await SyncConstraintsIfNeededAfterAddRecipes(recipeRowModels);
        _dimensionData.RecipeDataRows.AddRange(recipeRowModels);

        var typedIdsToLock = new List<NorrorelTypedId>();
        // The recipe-to-dimension mapping is recorded before locking is attempted, so it exists
        // even if a lock conflicts. The unlock methods read this mapping later to find which
        // recipe dimensions to release.
        HydrateDimensionData(_dimensionData, recipeRowModels, _entity.MultiblendLockMode);

        var recipesTypedIdsEnumerable = recipeRowModels.Select(x => x.TypedId);
        HydrateRecipesToLock(typedIdsToLock, recipesTypedIdsEnumerable, _entity.MultiblendLockMode);

        // Rows without a recipe dimension have nothing to lock at the dimension level.
        var recipeDimensionTypedIdsEnumerable = recipeRowModels.Where(x => x.RecipeDimensionId != null).Select(x => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, x.RecipeDimensionId));
        HydrateRecipeDimensionsToLock(typedIdsToLock, recipeDimensionTypedIdsEnumerable, _entity.MultiblendLockMode);

        // Recipe and recipe-dimension ids are sent in one request. A conflict does not stop the
        // load; the conflicting groups are only recorded in the shared state.
        await TryToLockTypedIds(typedIdsToLock);

        var loadedRecipeIds = unhydratedRecipes.Select(x => x.Id).ToList();

        _dimensionData.HasRecipeIdsWithOnlyFamily = true;
        // Recipes that only have a family are taken out of the list used to update material and
        // site data below.
        _dimensionData.RecipeIdsWithOnlyFamily.ForEach(x => loadedRecipeIds.Remove(x));

        var addedIngredientIds = new HashSet<int>();
        var addedSiteWithParentIds = new HashSet<int>();
        var addedSiteWithoutParentIds = new HashSet<int>();
        var orgIncludedRecipeIds = new HashSet<int>();
        var addedContractIds = new HashSet<int>();
        var orgIncludedProductIds = new HashSet<int>();
        var priceListIds = new HashSet<int>();

        var allSiteWithParentIds = _sharedState.AllSiteWithParentIds.ToHashSet();
        var allSiteWithoutParentIds = _sharedState.AllSiteWithoutParentIds.ToHashSet();

        await HydrateRelatedMaterialData(_dimensionData.RecipeDimensionId, addedSiteWithParentIds, _formulaCache.OrgIngredientIds, orgIncludedRecipeIds,
            orgIncludedProductIds, priceListIds, addedSiteWithoutParentIds, addedIngredientIds, allSiteWithParentIds, allSiteWithoutParentIds, loadedRecipeIds, _formulaCache.RecipeProductIds, addedContractIds);

        //------------------------------------------------------------------------------------------------
        // Update formula cache
        //------------------------------------------------------------------------------------------------
        if (allSiteWithParentIds.Any())
        {
            await _sharedState.UpdateSitesWithParent(allSiteWithParentIds, loadedRecipeIds);
        }
        if (allSiteWithoutParentIds.Any())
        {
            await _sharedState.UpdateSitesWithoutParent(allSiteWithoutParentIds, loadedRecipeIds);
        }

        HydrateAddedContractIds(addedContractIds);
    }

    private void HydrateAddedContractIds(HashSet<int> addedContractIds)
    {
        // A missing project template is treated as not applying contracts.
        if (_sharedState.ProjectTemplate?.ApplyContract ?? false)
        {
            var existingContractIds = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById.Keys;
            var contractIdsForMaterialConstraints = _entity.ContractMaterialConstraints.Select(x => x.Id);
            // Adds only contract ids that are not already loaded as multiblend contracts.
            _formulaCache.OrgContractIds.AddRange(contractIdsForMaterialConstraints.Except(existingContractIds, DefaultValues.ObjectIdComparer));
        }
    }

    private async Task HydrateRelatedMaterialData(int? mappedDimensionId, HashSet<int> addedSiteWithParentIds, HashSet<int> orgIngredientIds, HashSet<int> orgIncludedRecipeIds,
        HashSet<int> orgIncludedProductIds, HashSet<int> priceListIds, HashSet<int> addedSiteWithoutParentIds, HashSet<int> addedIngredientIds,
        HashSet<int> allSiteWithParentIds, HashSet<int> allSiteWithoutParentIds, List<int> loadedRecipeIds, List<int> loadedProductIds, HashSet<int> addedContractIds)
    {
        // A null or zero mapped dimension id both mean no recipe dimension. Only in that case is
        // component data fetched and the material, site and contract caches updated.
        if (mappedDimensionId.GetValueOrDefault() == 0)
        {
            var recipeComponentsDataEntry = await _businessServices.ExecuteFunction(
                Domain.ApiFunctions.ApiFunction.GetRecipeComponentsDataFromData, new Domain.DomainObjects.User(),
                new Domain.FunctionArguments.Multiblend.GetRecipeComponentsDataFromDataArgs(_formulaCache.OrgIngredientIds, _sharedState.AllSiteWithParentIds,
                    orgIncludedRecipeIds, orgIncludedProductIds, _sharedState.ProductEntryParameters.EffectiveConcentrateRatioAnalysisPointId,
                    _sharedState.ProductEntryParameters.IncludePriceData, priceListIds, _sharedState.AllSiteWithoutParentIds, addedIngredientIds, orgIngredientIds,
                    allSiteWithParentIds, allSiteWithoutParentIds, _formulaCache.OrgContractIds, _sharedState.ProductEntryParameters.UseDirectMaterialLink));
            var recipeComponentsDataResponse = JsonExtensions.FromJson<Domain.FunctionArguments.Multiblend.GetRecipeComponentsDataFromDataResponse>(recipeComponentsDataEntry.Result.Json);
            // The price-list entry and direct-material-link flag returned by the call replace the
            // shared entry parameters, so later requests use these values.
            _sharedState.ProductEntryParameters.PriceListEntryId = recipeComponentsDataResponse.PriceListEntryId;
            _sharedState.ProductEntryParameters.UseDirectMaterialLink = recipeComponentsDataResponse.UseDirectMaterialLink;
            await _formulaCache.UpdateProductsWithIngredients(_formulaCache.OrgIngredientIds, loadedRecipeIds, loadedProductIds);
            _sharedState.GlobalFormulaRelatedData.ConsolidatedStaticMaterialConstraintIds.UnionWith(addedIngredientIds);

            // Only sites not already part of the full site sets are pushed into the formula cache.
            addedSiteWithParentIds.ExceptWith(allSiteWithParentIds);
            await _formulaCache.UpdateSitesWithParent(addedSiteWithParentIds, loadedRecipeIds);
            addedSiteWithoutParentIds.ExceptWith(allSiteWithoutParentIds);
            await _formulaCache.UpdateSitesWithoutParent(addedSiteWithoutParentIds, loadedRecipeIds);
        }
    }
}
