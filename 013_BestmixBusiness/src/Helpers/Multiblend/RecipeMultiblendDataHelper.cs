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
    private readonly List<NorrorelTypedId> _recipeTypedIdsForWichLockIsAlreadyChecked;

    public RecipeMultiblendDataHelper(IBestmixSharedBusinessServices businessServices, RecipeMultiblendSharedState sharedState, int dimensionId,
            RecipeMultiblendDimensionData dimensionData, Domain.DomainObjects.Multiblend.RecipeMultiblend entity)
    {
        _businessServices = businessServices;
        _sharedState = sharedState;
        _dimensionId = dimensionId;
        _dimensionData = dimensionData;
        _formulaCache = _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache;
        _entity = entity;
        _recipeTypedIdsForWichLockIsAlreadyChecked = new List<NorrorelTypedId>();
    }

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

        // If the sequence is null, recipesTypedIds is null here and the Except below throws.
        var recipesTypedIds = recipesTypedIdsEnumerable?.ToList();
        // Each recipe is checked for locks only once per helper. Recipes seen before are skipped,
        // but every id is still recorded, including ids the user may not update, so they are never
        // rechecked.
        var typedIdsNotCheckedForLocksBefore = recipesTypedIds.Except(_recipeTypedIdsForWichLockIsAlreadyChecked).ToList();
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

        var recipeDimensionTypedIds = recipeDimensionTypedIdsEnumerable.ToList();
        var filteredResult = FilterOnAtLeastUpdateRights(recipeDimensionTypedIds).ToList();

        if (filteredResult.Any())
        {
            typedIdsToLock.AddRange(filteredResult);
        }
    }

    private async Task TryToLockTypedIds(List<NorrorelTypedId> typedIds)
    {
        if (!typedIds.Any())
        {
            return;
        }

        var entityLockGroupId = await _sharedState.EntityLockGroupIdTask;

        // Without a lock group nothing is locked, and the load carries on as normal.
        if (entityLockGroupId is null)
            return;

        var result = JsonExtensions.FromJson<TryAddLocksToGroupResult>((await _businessServices.ExecuteFunction(
            Domain.ApiFunctions.ApiFunction.TryAddLocksToGroup, new Domain.DomainObjects.User(),
            new TryAddLocksToGroupArgs(entityLockGroupId.Value, typedIds))).Result.Json!);

        // Only conflicting groups are kept. A successful lock needs no further bookkeeping here.
        if (!result.EntitiesLocked)
        {
            _sharedState.AddConflictingLockGroups(result.ConflictingLockGroups);
        }
    }

    public static async Task TryToUnlockRecipes(List<NorrorelTypedId> recipeTypedIds, MultiblendLockMode entityLockMode, 
        RecipeMultiblendDimensionData dimensionData, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices)
    {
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
            // A recipe with no recorded dimension maps to 0 and is skipped. This assumes
            // GetValueForKey returns the default value for a missing key.
            var recipeDimensionTypedIds = recipeTypedIds.Select(x => dimensionData.RecipeDimensionIdByRecipeId.GetValueForKey(x.Id))
                .Where(id => id != 0).Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id)).ToList();
            typedIdsToUnlock.AddRange(recipeDimensionTypedIds);
        }

        if (typedIdsToUnlock.Any())
        {
            var result = await businessServices.ExecuteFunction(ApiFunction.RemoveLocksFromGroup, new Domain.DomainObjects.User(),
                new RemoveLocksFromGroupArgs(entityLockGroupId.Value, typedIdsToUnlock));

            // Local state is cleared only after the server confirms the removal. Released locks
            // are dropped from the conflict list, and the recipe-to-dimension mapping entries are
            // removed so they are not released twice.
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

    public static async Task TryToUnlockRecipeDimensions(MultiblendLockMode entityLockMode,
        RecipeMultiblendDimensionData dimensionData, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices)
    {
        if (!entityLockMode.ShouldLockRecipeDimensions())
            return;

        // Releases every recipe dimension recorded for this dimension data. Only positive ids
        // count, and the mapping itself is left unchanged.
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

        // Ids are grouped by list object type so the cache is queried once per type. Only entities
        // the current user may update are kept, since locks are taken only on those.
        return filteredResult.GroupBy(x => x.DomainType.ListObjectType, x => x.Id).SelectMany(listObjectTypeAndIds =>
        {
            var listObjectType = listObjectTypeAndIds.Key;
            var ids = listObjectTypeAndIds;
            return _businessServices.ListObjectCache.Get(listObjectType, ids)
                .Where(x => _businessServices.Context.Permissions.HasDataPermission(x, EntityPermission.Update, false))
                .Select(x => x.GetTypedId());
        });
    }

    private async Task SyncConstraintsIfNeededAfterAddRecipes(IList<RecipeMultiblendRecipeDataGetRowModel> recipes)
    {
        var currentDimension = _businessServices.ListObjectCache.Get<ListDimension>(_dimensionId);
        // Constraints are copied only for the kinds this dimension does not manage itself.
        // Composition constraints cover the material, cost and declaration blocks, and analysis
        // constraints cover nutrient and concentrate-ratio constraints.
        if (!currentDimension.UseDimensionCompositionConstraints || !currentDimension.UseDimensionAnalysisConstraints)
        {
            // Only recipes known as optimizable in some dimension can be synced. The others keep
            // the constraints their row was built with.
            var recipesWhereSyncIsNeeded = recipes.Where(recipeRow =>
                _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.ContainsKey(recipeRow.Id)).ToList();
            if (recipesWhereSyncIsNeeded.Any())
            {
                var preferredDimensionId = GetPreferredDimensionId(recipesWhereSyncIsNeeded.Select(recipeRow => recipeRow.Id));
                var preferredDimension = await _sharedState.Dimensions.GetDimensionData(preferredDimensionId);
                foreach (var recipeRow in recipesWhereSyncIsNeeded)
                {
                    var recipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeRow.Id);
                    var formulaData = preferredDimension.Formulas.GetValueForKey<NorrorelTypedId, FormulaData>(recipeTypedId);
                    if (formulaData == null)
                    {
                        // Fallback when the preferred dimension has no formula for this recipe. It
                        // takes the recipe's first listed dimension, so every recipe reaching here
                        // must have a non-empty entry in this map.
                        var anyOtherDimensionId = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId[recipeRow.Id].First();
                        formulaData = (await _sharedState.Dimensions.GetDimensionData(anyOtherDimensionId)).
                            Formulas.GetValueForKey<NorrorelTypedId, FormulaData>(recipeTypedId);
                    }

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

                    if (!currentDimension.UseDimensionAnalysisConstraints)
                    {
                        recipeRow.NutrientConstraintsJson = formulaData.NutrientConstraints.ToDbJson();
                        recipeRow.ConcentrateRatioConstraintsJson = formulaData.ConcentrateRatioConstraints.ToDbJson();
                    }
                }
            }
        }
    }

    private int GetPreferredDimensionId(IEnumerable<int> recipeIds)
    {
        var recipeDimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        var currentAndFutureDimensionIds = recipeDimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(_sharedState.FirstDimensionId);
        var numberOfRecipesByDimensionId = new Dictionary<int, int>();
        foreach (var dimensionId in currentAndFutureDimensionIds)
        {
            numberOfRecipesByDimensionId[dimensionId] = 0;
        }

        foreach (var recipeId in recipeIds)
        {
            var dimensionIdsForRecipeId = _sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(recipeId);
            foreach (var dimensionId in dimensionIdsForRecipeId)
            {
                // The indexer throws if a recipe lists a dimension that is not among the current
                // and future dimensions, because only those were seeded with zero.
                numberOfRecipesByDimensionId[dimensionId]++;
            }
        }

        // Max throws on an empty sequence, so at least one current or future dimension must exist
        // when this is called.
        var maxValue = numberOfRecipesByDimensionId.Values.Max();
        // Picks the first dimension in current-and-future order that holds the most of the given
        // recipes, so ties go to the earliest one. Example: counts {A:2, B:2, C:1} in order A, B,
        // C gives A.
        var preferredDimensionId = currentAndFutureDimensionIds.First(dimensionId => numberOfRecipesByDimensionId[dimensionId] == maxValue);

        return preferredDimensionId;
    }
}
