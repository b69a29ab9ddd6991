/*
 * Loads what newly added formulas in one multiblend dimension need into the shared caches, records
 * the recipe dimension of each recipe, and adds the recipes and recipe dimensions the user may
 * update to the shared entity lock group, with static helpers that release those locks again. All
 * instances built on the same RecipeMultiblendSharedState share one GlobalFormulaRelatedData, one
 * formula cache, one lock group id task and one list of conflicting lock groups. Each instance
 * also remembers which recipe typed ids it has already considered for locking.
 * HydrateDimensionData must fill RecipeDimensionIdByRecipeId before TryToUnlockRecipes or
 * TryToUnlockRecipeDimensions run, since both read recipe dimension ids only from that map.
 */
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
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

public partial class RecipeMultiblendDataHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly RecipeMultiblendSharedState _sharedState;
    private readonly int _dimensionId;
    private readonly RecipeMultiblendDimensionData _dimensionData;
    private readonly FormulaCache _formulaCache;
    private readonly Domain.DomainObjects.Multiblend.RecipeMultiblend _entity;
    /// <summary>
    /// Recipe typed ids already passed through HydrateRecipesToLock on this instance, including ids
    /// the user lacks rights for, so that no recipe is filtered and proposed for locking twice.
    /// </summary>
    private readonly List<NorrorelTypedId> _recipeTypedIdsForWichLockIsAlreadyChecked;

    public RecipeMultiblendDataHelper(IBestmixSharedBusinessServices businessServices, RecipeMultiblendSharedState sharedState, int dimensionId,
            RecipeMultiblendDimensionData dimensionData, Domain.DomainObjects.Multiblend.RecipeMultiblend entity)
    {
        _businessServices = businessServices;
        _sharedState = sharedState;
        _dimensionId = dimensionId;
        _dimensionData = dimensionData;
        // Taken from shared state, so every dimension helper on that state fills and reads one
        // cache.
        _formulaCache = _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache;
        _entity = entity;
        _recipeTypedIdsForWichLockIsAlreadyChecked = new List<NorrorelTypedId>();
    }

    /// <summary>
    /// Loads the given recipes, their products and the material, site, declaration, price and
    /// contract data they need into this dimension; see SynchronizeFormulaData.
    /// </summary>
    public async Task GetRecipeDataForOptimize(List<int> recipeIds)
    {
        await SynchronizeFormulaData(recipeIds);
    }

    private void HydrateAddedContractIds(HashSet<int> addedContractIds)
    {
        // A null template counts as not applying contracts, so nothing is added. Otherwise the ids
        // of the entity's contract material constraints that are not yet cached are added; with
        // constraints 3, 5 and 7 and contract 5 cached, 3 and 7 are added.
        if (_sharedState.ProjectTemplate?.ApplyContract ?? false)
        {
            var existingContractIds = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById.Keys;
            var contractIdsForMaterialConstraints = _entity.ContractMaterialConstraints.Select(x => x.Id);
            addedContractIds.UnionWith(contractIdsForMaterialConstraints.Except(existingContractIds));
        }
    }

    /// <summary>
    /// Loads what the newly added formulas need and the caches lack: details, customer and site
    /// overlays of new ingredients, site overlays of known ingredients for new sites, production
    /// properties, missing price lists and their site overlays, enzyme models, stocklist site values
    /// and the added contracts.
    /// </summary>
    private async Task HydrateRelatedMaterialData(int? mappedDimensionId, HashSet<int> addedSiteWithParentIds, HashSet<int> orgIngredientIds, HashSet<int> orgIncludedRecipeIds,
        HashSet<int> orgIncludedProductIds, HashSet<int> priceListIds, HashSet<int> addedSiteWithoutParentIds, HashSet<int> addedIngredientIds,
        HashSet<int> allSiteWithParentIds, HashSet<int> allSiteWithoutParentIds, List<int> loadedRecipeIds, List<int> loadedProductIds, HashSet<int> addedContractIds)
    {
        // Null lists become empty ones so the Except calls below can run on them.
        loadedRecipeIds ??= [];
        loadedProductIds ??= [];
        var globalFormulaRelatedData = _sharedState.GlobalFormulaRelatedData;

        // New ingredients have nothing cached yet, so they need their details and the overlays of
        // every site, not only the added ones.
        if (addedIngredientIds.Any())
        {
            await GetIngredient(addedIngredientIds.ToList(), _entity.CustomerId, _formulaCache);
            await GetIngredientSiteOverlay(addedIngredientIds.ToList(), allSiteWithParentIds.ToList(), _formulaCache);
        }

        // Ingredients already cached only lack the overlays of the sites that are new.
        if (addedSiteWithParentIds.Any() && orgIngredientIds.Any())
        {
            await GetIngredientSiteOverlay(orgIngredientIds.ToList(), addedSiteWithParentIds.ToList(), _formulaCache);
        }

        // Production properties are fetched even when nothing was added. They cover new
        // ingredients and the recipes and products loaded now that were not originally included,
        // across all sites without parent; the next call covers known ingredients for the new
        // sites only.
        await GetProductionProperties(addedIngredientIds.ToList(), loadedRecipeIds.Except(orgIncludedRecipeIds).ToList(),
            loadedProductIds.Except(orgIncludedProductIds).ToList(), allSiteWithoutParentIds.ToList());
        if (addedSiteWithoutParentIds.Any() && orgIngredientIds.Any())
        {
            await GetProductionProperties(orgIngredientIds.ToList(), null, null, addedSiteWithoutParentIds.ToList());
        }

        // A price list not cached yet is loaded with the overlays of every site, while a cached
        // one only lacks the new sites. With ids {1, 2} and only 2 cached, list 1 is loaded for
        // all sites and list 2 gets the added sites' overlays.
        var missingPriceListIds = priceListIds.Except(globalFormulaRelatedData.IngredientPricelistById.Keys).ToList();
        if (missingPriceListIds.Any())
        {
            await GetIngredientPriceList(missingPriceListIds, _entity.CustomerId);
            await GetIngredientPricelistSiteOverlay(missingPriceListIds, allSiteWithParentIds.ToList());
        }
        var knownPriceListIds = priceListIds.Except(missingPriceListIds).ToList();
        if (knownPriceListIds.Any() && addedSiteWithParentIds.Any())
        {
            await GetIngredientPricelistSiteOverlay(knownPriceListIds, addedSiteWithParentIds.ToList());
        }

        await LoadEnzymeModelData(loadedRecipeIds, loadedProductIds);

        // Stocklist site values are only fetched for added sites and only when a stocklist exists.
        if (globalFormulaRelatedData.MultiblendStockCache.HasStocklist)
        {
            await GetStocklistSiteValues(globalFormulaRelatedData.MultiblendStockCache, addedSiteWithoutParentIds.ToList());
        }

        if (addedContractIds.Any())
        {
            await GetContract(addedContractIds, globalFormulaRelatedData.MultiblendContractsById);
        }
    }

    /// <summary>
    /// Only acts when the lock mode covers recipe dimensions. Rows without a recipe dimension are
    /// skipped, and a later row for the same recipe overwrites an earlier one.
    /// </summary>
    private void HydrateDimensionData(RecipeMultiblendDimensionData dimensionData, IEnumerable<RecipeMultiblendRecipeDataGetRowModel> recipesToCheckForLocks, MultiblendLockMode entityLockMode)
    {
        if (!entityLockMode.ShouldLockRecipeDimensions())
        {
            return;
        }

        foreach (var x in recipesToCheckForLocks.Where(x => x.RecipeDimensionId != null))
        {
            dimensionData.RecipeDimensionIdByRecipeId[x.Id] = x.RecipeDimensionId!.Value;
        }
    }

    private void HydrateRecipesToLock(List<NorrorelTypedId> typedIdsToLock, IEnumerable<NorrorelTypedId>? recipesTypedIdsEnumerable, MultiblendLockMode entityLockMode)
    {
        if (!entityLockMode.ShouldLockRecipes())
        {
            return;
        }

        var recipesTypedIds = recipesTypedIdsEnumerable?.ToList();
        // Except also removes duplicates, so each recipe id reaches the rights filter once.
        var typedIdsNotCheckedForLocksBefore = recipesTypedIds.Except(_recipeTypedIdsForWichLockIsAlreadyChecked).ToList();
        // Ids are marked as checked before the rights filter, so ids the user cannot update are
        // not evaluated again on later calls.
        _recipeTypedIdsForWichLockIsAlreadyChecked.AddRange(recipesTypedIds);
        var filteredResult = FilterOnAtLeastUpdateRights(typedIdsNotCheckedForLocksBefore).ToList();
        if (filteredResult.Any())
        {
            typedIdsToLock.AddRange(filteredResult);
        }
    }

    private void HydrateRecipeDimensionsToLock(List<NorrorelTypedId> typedIdsToLock, IEnumerable<NorrorelTypedId> recipeDimensionTypedIdsEnumerable, MultiblendLockMode entityLockMode)
    {
        if (!entityLockMode.ShouldLockRecipeDimensions())
        {
            return;
        }

        // Unlike recipes, recipe dimensions have no memory of earlier checks, so every call
        // filters all the ids it is given.
        var recipeDimensionTypedIds = recipeDimensionTypedIdsEnumerable.ToList();
        var filteredResult = FilterOnAtLeastUpdateRights(recipeDimensionTypedIds).ToList();

        if (filteredResult.Any())
        {
            typedIdsToLock.AddRange(filteredResult);
        }
    }

    private async Task TryToLockTypedIds(List<NorrorelTypedId> typedIds)
    {
        // An empty list returns before waiting for the lock group id, so no lock call is made.
        if (!typedIds.Any())
        {
            return;
        }

        var entityLockGroupId = await _sharedState.EntityLockGroupIdTask;

        // Without a lock group id no locking takes place.
        if (entityLockGroupId is null)
            return;

        // Runs TryAddLocksToGroup with a new User object and reads the result from the returned
        // JSON, which is expected to be present.
        var result = JsonExtensions.FromJson<TryAddLocksToGroupResult>((await _businessServices.ExecuteFunction(
            Domain.ApiFunctions.ApiFunction.TryAddLocksToGroup, new Domain.DomainObjects.User(),
            new TryAddLocksToGroupArgs(entityLockGroupId.Value, typedIds))).Result.Json!);

        // When the locks cannot all be added, the groups holding conflicting locks are recorded in
        // shared state; nothing is retried.
        if (!result.EntitiesLocked)
        {
            _sharedState.AddConflictingLockGroups(result.ConflictingLockGroups);
        }
    }

    public static async Task TryToUnlockRecipes(List<NorrorelTypedId> recipeTypedIds, MultiblendLockMode entityLockMode, 
        RecipeMultiblendDimensionData dimensionData, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices)
    {
        // Returns early when there are no recipes or the lock mode covers neither recipes nor
        // recipe dimensions.
        if (recipeTypedIds.IsNullOrEmpty() || !(entityLockMode.ShouldLockRecipes() || entityLockMode.ShouldLockRecipeDimensions()))
            return;

        var entityLockGroupId = await sharedState.EntityLockGroupIdTask;

        if (entityLockGroupId is null)
            return;

        var typedIdsToUnlock = new List<NorrorelTypedId>();

        if (entityLockMode.ShouldLockRecipes())
        {
            typedIdsToUnlock.AddRange(recipeTypedIds);
        }

        if (entityLockMode.ShouldLockRecipeDimensions())
        {
            // Each recipe is mapped to its recorded recipe dimension and lookups returning 0 are
            // dropped. For recipes 10 and 11 with only 10 mapped to 4, in a mode covering both,
            // the unlock list is Recipe 10, Recipe 11 and RecipeDimension 4.
            var recipeDimensionTypedIds = recipeTypedIds.Select(x => dimensionData.RecipeDimensionIdByRecipeId.GetValueForKey(x.Id))
                .Where(id => id != 0).Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id)).ToList();
            typedIdsToUnlock.AddRange(recipeDimensionTypedIds);
        }

        if (typedIdsToUnlock.Any())
        {
            var result = await businessServices.ExecuteFunction(ApiFunction.RemoveLocksFromGroup, new Domain.DomainObjects.User(),
                new RemoveLocksFromGroupArgs(entityLockGroupId.Value, typedIdsToUnlock));

            // Only after a successful removal are the released locks taken out of the cached
            // conflicting lock groups, so they no longer count as conflicts. The map entries are
            // also removed so TryToUnlockRecipeDimensions will not release them again. On failure
            // all state stays as it was.
            if (result.Success)
            {
                foreach (var lockGroup in sharedState.ConflictingLockGroups)
                {
                    lockGroup.Locks.Where(x => typedIdsToUnlock.Contains(x.EntityTypedId)).ToList().ForEach(lockToRemove => lockGroup.Locks.Remove(lockToRemove));
                }

                if (entityLockMode.ShouldLockRecipeDimensions())
                {
                    foreach (var recipeId in recipeTypedIds.Select(x => x.Id))
                    {
                        dimensionData.RecipeDimensionIdByRecipeId.Remove(recipeId, out _);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases the recipe dimension of every recipe still in the map whose id is positive. The map
    /// is not cleared and the call's result is not checked.
    /// </summary>
    public static async Task TryToUnlockRecipeDimensions(MultiblendLockMode entityLockMode,
        RecipeMultiblendDimensionData dimensionData, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices)
    {
        if (!entityLockMode.ShouldLockRecipeDimensions())
            return;

        var recipeDimensionTypedIds = dimensionData.RecipeDimensionIdByRecipeId.Values.Where(id => id > 0).Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id)).ToList();

        if (!recipeDimensionTypedIds.Any())
            return;

        var entityLockGroupId = await sharedState.EntityLockGroupIdTask;

        if (entityLockGroupId is null)
            return;

        await businessServices.ExecuteFunction(ApiFunction.RemoveLocksFromGroup, new Domain.DomainObjects.User(),
            new RemoveLocksFromGroupArgs(entityLockGroupId.Value, recipeDimensionTypedIds));
    }

    private IEnumerable<NorrorelTypedId> FilterOnAtLeastUpdateRights(IEnumerable<NorrorelTypedId> filteredResult)
    {

        // Ids are grouped by list object type so the list object cache is queried once per type.
        // Only objects on which the current context has Update data permission are kept, and they
        // are returned as typed ids. The result is lazy and callers materialize it with ToList.
        return filteredResult.GroupBy(x => x.DomainType.ListObjectType, x => x.Id).SelectMany(listObjectTypeAndIds =>
        {
            var listObjectType = listObjectTypeAndIds.Key;
            var ids = listObjectTypeAndIds;
            return _businessServices.ListObjectCache.Get(listObjectType, ids)
                .Where(x => _businessServices.Context.Permissions.HasDataPermission(x, EntityPermission.Update, false))
                .Select(x => x.GetTypedId());
        });
    }

    /// <summary>
    /// Used when the current dimension does not use its own composition constraints, its own
    /// analysis constraints or both. Then the constraint JSON of each added recipe row is copied
    /// from a dimension where that recipe is optimizable. Rows for recipes that are not optimizable
    /// anywhere are left untouched.
    /// </summary>
    private async Task SyncConstraintsIfNeededAfterAddRecipes(IList<RecipeMultiblendRecipeDataGetRowModel> recipes)
    {
        var currentDimension = _businessServices.ListObjectCache.Get<ListDimension>(_dimensionId);
        if (!currentDimension.UseDimensionCompositionConstraints || !currentDimension.UseDimensionAnalysisConstraints)
        {
            var recipesWhereSyncIsNeeded = recipes.Where(recipeRow =>
                _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.ContainsKey(recipeRow.Id)).ToList();
            if (recipesWhereSyncIsNeeded.Any())
            {
                // One preferred dimension is picked for the whole batch, so most rows can be
                // copied from a single loaded dimension.
                var preferredDimensionId = GetPreferredDimensionId(recipesWhereSyncIsNeeded.Select(recipeRow => recipeRow.Id));
                var preferredDimension = await _sharedState.Dimensions.GetDimensionData(preferredDimensionId);
                foreach (var recipeRow in recipesWhereSyncIsNeeded)
                {
                    var recipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeRow.Id);
                    var formulaData = preferredDimension.Formulas.GetValueForKey<NorrorelTypedId, FormulaData>(recipeTypedId);
                    // If the preferred dimension has no formula for this recipe, the first
                    // dimension listed for the recipe is used instead.
                    if (formulaData == null)
                    {
                        var anyOtherDimensionId = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId[recipeRow.Id].First();
                        formulaData = (await _sharedState.Dimensions.GetDimensionData(anyOtherDimensionId)).
                            Formulas.GetValueForKey<NorrorelTypedId, FormulaData>(recipeTypedId);
                    }

                    // Composition constraints are replaced only when the dimension does not keep
                    // its own. UsedMainMaterialConstraints may be null, in which case its JSON is
                    // set to null.
                    if (!currentDimension.UseDimensionCompositionConstraints)
                    {
                        recipeRow.MaterialConstraintsJson = formulaData.MaterialConstraints.ToDbJson();
                        recipeRow.MainMaterialConstraintsJson = formulaData.MainMaterialConstraints.ToDbJson();
                        recipeRow.UsedMainMaterialConstraintsJson = formulaData.UsedMainMaterialConstraints?.ToDbJson();
                        recipeRow.ConsolidatedMaterialConstraintsJson = formulaData.ConsolidatedMaterialConstraints.ToDbJson();
                        recipeRow.MaterialExternalConstraintsJson = formulaData.ExternalMaterialConstraints.ToDbJson();
                        recipeRow.MaterialInternalConstraintsJson = formulaData.InternalMaterialConstraints.ToDbJson();
                        recipeRow.MaterialCostConstraintsJson = formulaData.MaterialCostConstraints.ToDbJson();
                        recipeRow.NutrientCostConstraintsJson = formulaData.NutrientCostConstraints.ToDbJson();
                        recipeRow.RecipeDeclarationSettingsJson = formulaData.RecipeDeclarationSettings.ToDbJson();
                    }

                    // Nutrient and concentrate ratio constraints form the analysis group and are
                    // replaced only when the dimension does not keep its own analysis constraints.
                    if (!currentDimension.UseDimensionAnalysisConstraints)
                    {
                        recipeRow.NutrientConstraintsJson = formulaData.NutrientConstraints.ToDbJson();
                        recipeRow.ConcentrateRatioConstraintsJson = formulaData.ConcentrateRatioConstraints.ToDbJson();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts how many of the given recipes are optimizable in each current or future dimension and
    /// returns the first dimension in that order with the highest count. With order [5, 6, 7],
    /// recipe A in {6, 7} and recipe B in {7}, the counts are 0, 1 and 2, so 7 is returned. With a
    /// tie, the earlier dimension wins.
    /// </summary>
    private int GetPreferredDimensionId(IEnumerable<int> recipeIds)
    {
        var recipeDimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        var currentAndFutureDimensionIds = recipeDimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(_sharedState.FirstDimensionId);
        var numberOfRecipesByDimensionId = new Dictionary<int, int>();
        foreach (var dimensionId in currentAndFutureDimensionIds)
        {
            // Each dimension starts at zero so that dimensions with no recipes still take part in
            // the maximum and the ordering.
            numberOfRecipesByDimensionId[dimensionId] = 0;
        }

        foreach (var recipeId in recipeIds)
        {
            var dimensionIdsForRecipeId = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(recipeId);
            foreach (var dimensionId in dimensionIdsForRecipeId)
            {
                // Every dimension listed for a recipe must be among the current and future
                // dimensions, because the indexer throws KeyNotFoundException for any other key.
                numberOfRecipesByDimensionId[dimensionId]++;
            }
        }

        // Max throws if there are no current or future dimensions, so at least one must exist.
        var maxValue = numberOfRecipesByDimensionId.Values.Max();
        var preferredDimensionId = currentAndFutureDimensionIds.First(dimensionId => numberOfRecipesByDimensionId[dimensionId] == maxValue);

        return preferredDimensionId;
    }
}
