/*
 * Rebuilds the multiblend recipe's material list for each dimension, then rebuilds the recipe and
 * site lookups in the shared materials cache. RefreshMaterials walks the current and future
 * dimensions from last to first, so each dimension can copy materials from the one after it. Along
 * the way it fills shared cache maps: participating main recipe ids per dimension, the included
 * formulas that hold each material, and a site id per formula. EnsureSyncedMaterialsCache runs
 * this rebuild only while the cache's recalculate flag is set, then clears the flag. All working
 * data lives in the shared state and the entity passed to the constructor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
    private const int _globalSiteId = -1;
    /// <summary>
    /// Marks the global case with no dimensions, where no per-dimension materials are built.
    /// </summary>
    private const int _globalDimensionId = -1;

    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly RecipeMultiblendSharedState _sharedState;
    /// <summary>
    /// The recipe whose Materials list is cleared and refilled in place by RefreshMaterials.
    /// </summary>
    private readonly RecipeMultiblend _entity;

    public RecipeMultiblendMaterialsHelper(IBestmixSharedBusinessServices businessServices, RecipeMultiblendSharedState sharedState, RecipeMultiblend entity)
    {
        _businessServices = businessServices;
        _sharedState = sharedState;
        _entity = entity;
    }

    public async Task RefreshMaterials()
    {
        // If this is the global -1 marker, the whole per-dimension rebuild is skipped, but the
        // stock cache below can still be refreshed from the existing Materials.
        int startingDimensionId = _sharedState.FirstDimensionId;

        if (startingDimensionId != _globalDimensionId) //for global zero dimensions
        {
            await _sharedState.SyncDataForOptimization();

            bool takeFutureDimensionsIntoAccount = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;
            bool cacheMaterialDataForIncludedFormulas = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas;
            // These cache dictionaries are shared objects, so they are cleared and refilled in
            // place rather than replaced; anything already holding them sees the new contents.
            Dictionary<int, HashSet<int>> mainRecipeIdsThatParticipateByDimensionId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.MainRecipeIdsThatParticipateByDimensionId;
            Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> parentIncludeTypedIdsByMaterialTypedIdByDimensionId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ParentIncludeTypedIdsByMaterialTypedIdByDimensionId;
            Dictionary<NorrorelTypedId, int> siteIdByFormulaTypedId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.SiteIdByFormulaTypedId;

            // Only a positive customer id looks up overlays; otherwise null is passed on and the
            // overlay step has nothing to apply.
            Dictionary<int, IngredientCustomerOverlay>? customerOverlayByIngredientId = _entity.CustomerId > 0
                ? _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.CustomerOverlayByCustomerId.GetValueForKey(_entity.CustomerId)
                : null;

            // Clearing before the loop matters because the future-dimension step reads
            // _entity.Materials and must see only what this run has added.
            _entity.Materials.Clear();
            mainRecipeIdsThatParticipateByDimensionId.Clear();
            parentIncludeTypedIdsByMaterialTypedIdByDimensionId.Clear();
            siteIdByFormulaTypedId.Clear();

            RecipeMultiblendDimensionHelper dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(startingDimensionId);

            // Without a mapped dimension only the starting dimension is processed, so there is no
            // future dimension to carry materials from.
            List<int> dimensionIds = mappedDimensionId.HasValue == true ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(startingDimensionId) : [startingDimensionId];

            // Going from last to first means the later dimension's materials are already in
            // _entity.Materials when an earlier one looks them up. For ids [10, 20, 30], the order
            // is 30, 20, 10, and 20 can borrow from 30.
            for (int i = dimensionIds.Count - 1; i >= 0; i--)
            {
                int dimensionId = dimensionIds[i];

                Dictionary<NorrorelTypedId, FormulaProjectMaterial> projectMaterialsByTypedId = [];
                Dictionary<NorrorelTypedId, HashSet<int>> mainRecipeIdsByMaterialTypedId = [];
                Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> parentIncludedRecipeIdsByMaterialTypedId = [];
                // The empty map is stored in the cache first and filled by reference in the
                // hydrate step, so a dimension with no included formulas still gets an entry.
                parentIncludeTypedIdsByMaterialTypedIdByDimensionId[dimensionId] = parentIncludedRecipeIdsByMaterialTypedId;

                mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

                // This call also records the participating recipe ids for the dimension, which the
                // included-materials step below reads by key. It must run first or that lookup has
                // no entry.
                HashSet<NorrorelTypedId> mainMaterialsThatParticipate = await DetermineMainMaterialsUsedInDimension(dimensionId, mainRecipeIdsThatParticipateByDimensionId, mainRecipeIdsByMaterialTypedId, siteIdByFormulaTypedId);

                if (cacheMaterialDataForIncludedFormulas == true)
                {
                    HashSet<int> mainRecipeIdsThatParticipate = mainRecipeIdsThatParticipateByDimensionId[dimensionId];
                    await HydrateIncludedMaterialsUsedInDimension(dimensionId, parentIncludedRecipeIdsByMaterialTypedId, mainRecipeIdsThatParticipate, siteIdByFormulaTypedId);
                }

                foreach (NorrorelTypedId materialTypedId in mainMaterialsThatParticipate)
                {
                    FormulaProjectMaterial projectMaterial = new FormulaProjectMaterial(materialTypedId, false, mappedDimensionId)
                    {
                        FromFutureDimension = false,
                    };

                    ApplyIngredientOverlayDescription(customerOverlayByIngredientId, projectMaterial);

                    // Every material in the returned set was added to this map at the same moment,
                    // so the lookup has a value; the set is copied into a new list.
                    HashSet<int> formulaIds = mainRecipeIdsByMaterialTypedId.GetValueForKey(materialTypedId);
                    projectMaterial.Formulas = new List<int>(formulaIds);

                    // Add cannot hit a duplicate here because the keys come from a HashSet.
                    projectMaterialsByTypedId.Add(materialTypedId, projectMaterial);
                }

                // The last dimension in the list has no successor, so it is excluded by the index
                // check.
                if (takeFutureDimensionsIntoAccount == true && i < dimensionIds.Count - 1)
                {
                    int nextDimenionId = dimensionIds[i + 1];

                    List<FormulaProjectMaterial> futureMaterials = _entity.Materials.Where(x => x.DimensionId == nextDimenionId).ToList();

                    foreach (FormulaProjectMaterial futureMaterial in futureMaterials)
                    {
                        // A material the current dimension already uses keeps its own entry. Only
                        // materials missing here are copied, marked as coming from the future
                        // dimension, with no formulas and the same overlay text.
                        if (projectMaterialsByTypedId.ContainsKey(futureMaterial.MaterialTypedId) == false)
                        {
                            FormulaProjectMaterial projectMaterial = new FormulaProjectMaterial(futureMaterial.MaterialTypedId, false, dimensionId)
                            {
                                FromFutureDimension = true,
                                Formulas = [],
                                IngredientOverlayDescription = futureMaterial.IngredientOverlayDescription
                            };

                            projectMaterialsByTypedId[projectMaterial.MaterialTypedId] = projectMaterial;
                        }
                    }
                }

                // Materials accumulate across iterations. In the 30, 20, 10 example, dimension
                // 20's pass leaves 30's and 20's materials in the list.
                _entity.Materials.AddRange(projectMaterialsByTypedId.Values);

                // A null setting counts as false. Each dimension stores a deep copy of the list as
                // it stands after its own pass, including materials from later dimensions.
                if (_sharedState.ProjectTemplate.ApplyContractStock.GetValueOrDefault() == true)
                {
                    var dimensionData = await _sharedState.Dimensions.GetDimensionData(dimensionId);
                    dimensionData.MultiblendContractStockCache.Materials = _entity.Materials.Clone();
                }
            }
        }

        // Also runs for the global case, copying whatever Materials the entity currently has into
        // the stock cache.
        if (_sharedState.ProjectTemplate.ApplyStock.GetValueOrDefault() == true)
        {
            _sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Materials = _entity.Materials.Clone();
        }
    }

    private async Task<HashSet<NorrorelTypedId>> DetermineMainMaterialsUsedInDimension(
        int dimensionId,
        Dictionary<int, HashSet<int>> mainRecipeIdsThatParticipateByDimensionId,
        Dictionary<NorrorelTypedId, HashSet<int>> mainRecipeIdsByMaterialTypedId,
        Dictionary<NorrorelTypedId, int> siteIdByFormulaTypedId)
    {
        HashSet<NorrorelTypedId> materialTypedIds = [];
        var dimensionData = await _sharedState.Dimensions.GetDimensionData(dimensionId);

        MultiblendForecastHelper forecastHelper = new MultiblendForecastHelper(_entity, dimensionData.ForecastList);
        // The set is stored per dimension for later callers as well as being used to filter the
        // formulas here.
        HashSet<int> mainRecipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, onLoad: false, optimizationOnly: false);
        mainRecipeIdsThatParticipateByDimensionId[dimensionId] = mainRecipeIdsThatParticipate;

        foreach (FormulaData formula in EnsureFormulasForOptimizationType(dimensionId, mainRecipeIdsThatParticipate))
        {
            // TryAdd keeps the first site recorded for a recipe; later formulas with the same
            // recipe id do not overwrite it.
            siteIdByFormulaTypedId.TryAdd(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, formula.RecipeId), formula.SiteId);

            // Products supply materials through their composition, while recipes supply them
            // through their material constraints.
            if (formula.IsProduct == true)
            {
                AddMaterialsUsedInMainProduct(formula, materialTypedIds, mainRecipeIdsByMaterialTypedId);
            }
            else
            {
                AddMaterialsUsedInMainRecipe(formula, materialTypedIds, mainRecipeIdsByMaterialTypedId);
            }
        }

        return materialTypedIds;
    }

    private IEnumerable<FormulaData> EnsureFormulasForOptimizationType(int dimensionId, HashSet<int> mainRecipeIdsThatParticipate)
    {
        return _sharedState.Dimensions.GetMainFormulasWithoutSyncData(_entity, dimensionId).Where(formula => mainRecipeIdsThatParticipate.Contains(formula.RecipeId)); //without sync the FormulaSource is not synced
    }

    private void AddMaterialsUsedInMainProduct(
        FormulaData product,
        HashSet<NorrorelTypedId> materialTypedIds,
        Dictionary<NorrorelTypedId, HashSet<int>> mainRecipeIdsByMaterialTypedId)
    {
        //in case Stock and Contract stock will be calculated with main product and not with main formula, then we must recalculate this in future also for them
        if (product.Composition.IsNotNullOrEmpty() == true)
        {
            // Components with a zero amount on base are skipped, so they never count as used.
            foreach (CompositionValue composition in product.Composition.Where(x => x.AmountOnBase != 0))
            {
                mainRecipeIdsByMaterialTypedId.GetOrAddValueForKey(composition.MaterialTypedId, () => []).Add(product.RecipeId);
                materialTypedIds.Add(composition.MaterialTypedId);
            }
        }
    }

    private void AddMaterialsUsedInMainRecipe(
        FormulaData recipe,
        HashSet<NorrorelTypedId> materialTypedIds,
        Dictionary<NorrorelTypedId, HashSet<int>> mainRecipeIdsByMaterialTypedId)
    {
        // Unlike products, every constraint counts, whatever its bounds.
        if (recipe.MaterialConstraints.IsNotNullOrEmpty() == true)
        {
            foreach (MaterialConstraint materialConstraint in recipe.MaterialConstraints)
            {
                mainRecipeIdsByMaterialTypedId.GetOrAddValueForKey(materialConstraint.MaterialTypedId, () => []).Add(recipe.RecipeId);
                materialTypedIds.Add(materialConstraint.MaterialTypedId);
            }
        }
    }

    private async Task HydrateIncludedMaterialsUsedInDimension(
        int dimensionId,
        Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> parentIncludeTypedIdsByMaterialTypedId,
        HashSet<int> mainRecipeIdsThatParticipate,
        Dictionary<NorrorelTypedId, int> siteIdByFormulaTypedId)
    {
        var dimensionData = await _sharedState.Dimensions.GetDimensionData(dimensionId);

        foreach (FormulaData mainFormula in EnsureFormulasForOptimizationType(dimensionId, mainRecipeIdsThatParticipate))
        {
            // The indexer throws if no material tree exists for a participating main formula.
            MaterialTree materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[mainFormula.Model.TypedId];

            FormulaData currentFormulaData = mainFormula;
            // Zero is the root node's id, so children of the root belong to the main formula
            // itself.
            int parentNodeId = 0;

            // The owning formula is only looked up again when the parent id changes, so
            // consecutive siblings reuse the previous lookup.
            foreach (NorrorelTreeNode treeNode in materialTree.TreeNodesWithoutRoot)
            {
                NorrorelTypedId nodeTypedId = materialTree.GetTypedIdForNodeId(treeNode.NodeId, false);

                if (treeNode.ParentNodeId != parentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                    {
                        currentFormulaData = mainFormula;
                    }
                    else
                    {
                        currentFormulaData = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, materialTree, dimensionData.Formulas);
                        // Only included formulas reached through a non-root parent get their site
                        // recorded here, with the first value kept.
                        siteIdByFormulaTypedId.TryAdd(currentFormulaData.Model.TypedId, currentFormulaData.SiteId);
                    }

                    parentNodeId = treeNode.ParentNodeId;
                }

                // Direct children of the root are materials of the main formula and are left out.
                // Deeper nodes map the material to each included formula that contains it; the
                // HashSet drops repeats.
                if (treeNode.ParentNodeId != 0)
                {
                    parentIncludeTypedIdsByMaterialTypedId.GetOrAddValueForKey(nodeTypedId, () => []).Add(currentFormulaData.Model.TypedId);
                }
            }
        }
    }

    /// <summary>
    /// Also public and static, so it can be called without a helper instance.
    /// </summary>
    public static void ApplyIngredientOverlayDescription
        (Dictionary<int, IngredientCustomerOverlay> customerOverlayByIngredientId, FormulaProjectMaterial projectMaterial)
    {
        // Three conditions must hold before the description is overwritten: the map has entries,
        // the material is an ingredient, and its id has an overlay. If any fails, the existing
        // description is left unchanged.
        if (customerOverlayByIngredientId.IsNotNullOrEmpty() && projectMaterial.MaterialTypedId.IsIngredient()
            && customerOverlayByIngredientId.TryGetValue(projectMaterial.MaterialTypedId.Id, out var ingredientOverlay))
        {
            projectMaterial.IngredientOverlayDescription = ingredientOverlay.OverlayDescription;
        }
    }

    public async Task<Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>> GetRecipesAndSitesByMaterialTypedId(int currentDimensionId)
    {
        // Syncing first means the lookup reads maps rebuilt from current materials whenever the
        // cache has been flagged for recalculation.
        await EnsureSyncedMaterialsCache();

        return _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecipesAndSitesByMaterialTypedIdByDimensionId.GetValueForKey(currentDimensionId);
    }

    private async Task EnsureSyncedMaterialsCache()
    {
        // When the flag is clear, the cached maps are returned as they are with no rebuild.
        if (_sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecalculateMaterialsForDimensions == true)
        {
            // RefreshMaterials must come first, because the maps read next are the ones it just
            // cleared and refilled.
            await RefreshMaterials();

            bool takeFutureDimensionsIntoAccount = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;
            bool cacheMaterialDataForIncludedFormulas = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas;
            Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> parentIncludeTypedIdsByMaterialTypedIdByDimensionId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ParentIncludeTypedIdsByMaterialTypedIdByDimensionId;
            Dictionary<NorrorelTypedId, int> siteIdByFormulaTypedId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.SiteIdByFormulaTypedId;

            Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>> recipesAndSitesByMaterialTypedIdByDimensionId =
                await InitializeRecipesAndSitesByMaterialTypedIdByDimensionId(takeFutureDimensionsIntoAccount, cacheMaterialDataForIncludedFormulas, parentIncludeTypedIdsByMaterialTypedIdByDimensionId, siteIdByFormulaTypedId);

            // The new result is copied into the existing dictionary instead of replacing it, so
            // the cache keeps the same instance.
            _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecipesAndSitesByMaterialTypedIdByDimensionId.Clear();

            foreach (KeyValuePair<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>> item in recipesAndSitesByMaterialTypedIdByDimensionId)
            {
                _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecipesAndSitesByMaterialTypedIdByDimensionId.TryAdd(item.Key, item.Value);
            }

            // The flag is cleared only after the rebuild succeeds; if any step throws, the next
            // call tries again.
            _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecalculateMaterialsForDimensions = false;
        }
    }
}
