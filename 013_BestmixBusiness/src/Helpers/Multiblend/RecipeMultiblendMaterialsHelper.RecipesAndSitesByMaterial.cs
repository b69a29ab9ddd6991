/*
 * Builds, for each dimension, a map from material typed id to the main recipes and included
 * formulas (each paired with a site) in which that material contributes, plus a combined entry
 * stored under key -1. Dimensions are walked from last to first, so that when future dimensions
 * count, each dimension can fold in the map already built for the dimension after it. The transfer
 * helpers merge recipe and include sets into an existing entry in place, and return a new entry
 * when first-dimension data has to move, because that data is set only through the constructor.
 * The rebuild method resets the shared materials cache and reapplies global constraints for each
 * dimension and then for the global dimension. The site lookup gathers site and material pairs,
 * adding global-site pairs when more than one site is in use.
 */
namespace Bestmix.Business.Helpers.Multiblend;

using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

public partial class RecipeMultiblendMaterialsHelper
{
    /// <summary>
    /// Returns a map keyed by dimension id, always including key -1. The include map passed in is
    /// also filled: it gains an empty entry for each visited dimension that had none. Every recipe
    /// and included formula met must have a key in the site map, or the indexer throws.
    /// </summary>
    private async Task<Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>>> InitializeRecipesAndSitesByMaterialTypedIdByDimensionId(
        bool takeFutureDimensionsIntoAccount,
        bool cacheMaterialDataForIncludedFormulas,
        Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> parentIncludeTypedIdsByMaterialTypedIdByDimensionId,
        Dictionary<NorrorelTypedId, int> siteIdByFormulaTypedId)
    {
        var recipesAndSitesByMaterialTypedIdByDimensionId = new Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>>();
        var startingDimensionId = _sharedState.FirstDimensionId;

        // no dimensions in the multiblend
        if (startingDimensionId == -1)
        {
            // Without dimensions, only an empty -1 entry is returned, and the sync step below
            // never runs.
            recipesAndSitesByMaterialTypedIdByDimensionId[-1] = new Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>();
            return recipesAndSitesByMaterialTypedIdByDimensionId;
        }

        await _sharedState.SyncDataForOptimization();

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(startingDimensionId);
        // When the starting dimension has no mapped id, only that one dimension is processed and
        // no future data is merged.
        var orderedListOfCurrentAndFutureDimensionIds = mappedDimensionId.HasValue
            ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(startingDimensionId)
            : [startingDimensionId];

        // The walk runs backwards so that the map at index + 1 is complete before it is read. For
        // the list [3, 5, 8], 8 is built first, then 5 takes in 8, then 3 takes in 5, which by
        // then already holds 8's data.
        for (var index = orderedListOfCurrentAndFutureDimensionIds.Count - 1; index >= 0; index--)
        {
            var dimensionId = orderedListOfCurrentAndFutureDimensionIds[index];
            var materialsByMaterialTypedId = recipesAndSitesByMaterialTypedIdByDimensionId.GetOrAddValueForKey(dimensionId, () => []);
            Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>? includeMaterialTypedIdsByMaterialTypedId = null;
            if (cacheMaterialDataForIncludedFormulas)
            {
                // The null-forgiving uses of this variable further down depend on this assignment,
                // which happens exactly when the same flag is set.
                includeMaterialTypedIdsByMaterialTypedId = parentIncludeTypedIdsByMaterialTypedIdByDimensionId.GetOrAddValueForKey(dimensionId, () => []);
            }

            foreach (var projectMaterial in _entity.Materials.Where(x => x.IsContributingToCalculations(dimensionId)))
            {
                var materialTypedId = projectMaterial.MaterialTypedId;

                // Each main recipe id is turned into a recipe typed id only to look up its site;
                // the set keeps the plain recipe id.
                var recipeIdsWithSiteIdForMainRecipes = projectMaterial.Formulas.Select(recipeId => new RecipeIdWithSiteId(recipeId, siteIdByFormulaTypedId[NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId)])).ToHashSet();
                HashSet<FormulaTypedIdWithSiteId>? includeFormulaTypedIdsWithSiteIdForIncludeTypedIds = null;
                if (cacheMaterialDataForIncludedFormulas && includeMaterialTypedIdsByMaterialTypedId!.TryGetValue(materialTypedId, out var includedFormulaTypedIds))
                {
                    includeFormulaTypedIdsWithSiteIdForIncludeTypedIds = includedFormulaTypedIds.Select(x => new FormulaTypedIdWithSiteId(x, siteIdByFormulaTypedId[x])).ToHashSet();
                }

                // An entry is stored only when the project material contributes in this dimension,
                // so the key set differs from one dimension to the next.
                var recipesAndSites = new RecipeMultiblendMaterialForDimension(materialTypedId, dimensionId, projectMaterial, recipeIdsWithSiteIdForMainRecipes, includeFormulaTypedIdsWithSiteIdForIncludeTypedIds);

                materialsByMaterialTypedId[materialTypedId] = recipesAndSites;
            }

            if (cacheMaterialDataForIncludedFormulas)
            {
                // Materials that appear only through included formulas still get an entry, with
                // int.MinValue as the first dimension, no project material and no main recipes.
                var materialTypedIdsNotInMainRecipes = includeMaterialTypedIdsByMaterialTypedId!.Keys.Except(materialsByMaterialTypedId.Keys).ToList();
                foreach (var materialTypedId in materialTypedIdsNotInMainRecipes)
                {
                    var firstDimensionParticipation = int.MinValue;
                    FormulaProjectMaterial? firstProjectMaterial = null;
                    HashSet<RecipeIdWithSiteId>? recipeIdsWithSiteIdForMainRecipes = null;
                    var includeFormulaTypedIdsWithSiteId = includeMaterialTypedIdsByMaterialTypedId[materialTypedId].Select(x => new FormulaTypedIdWithSiteId(x, siteIdByFormulaTypedId[x])).ToHashSet();
                    var recipesAndSites = new RecipeMultiblendMaterialForDimension(materialTypedId, firstDimensionParticipation, firstProjectMaterial, recipeIdsWithSiteIdForMainRecipes, includeFormulaTypedIdsWithSiteId);
                    materialsByMaterialTypedId[materialTypedId] = recipesAndSites;
                }
            }

            // The last dimension has nothing after it, so only earlier indices merge forward data.
            if (takeFutureDimensionsIntoAccount && index < orderedListOfCurrentAndFutureDimensionIds.Count - 1)
            {
                var laterDimensionId = orderedListOfCurrentAndFutureDimensionIds[index + 1];
                foreach (var materialDataForFollowingDimension in recipesAndSitesByMaterialTypedIdByDimensionId[laterDimensionId].Values)
                {
                    if (materialsByMaterialTypedId.TryGetValue(materialDataForFollowingDimension.MaterialTypedId, out var recipesAndSitesForMaterial))
                    {
                        // The merge adds to the existing entry's sets in place; the map needs
                        // rewriting only when a new entry object was returned. Included-formula
                        // sets are not merged on this path.
                        if (TransferMaterialDimensionData(materialDataForFollowingDimension, ref recipesAndSitesForMaterial, cacheMaterialDataForIncludedFormulas, false))
                        {
                            materialsByMaterialTypedId[materialDataForFollowingDimension.MaterialTypedId] = recipesAndSitesForMaterial;
                        }
                    }
                    else
                    {
                        // A material seen only in the later dimension is stored as the same
                        // instance, so the two dimension maps share it, and later in-place
                        // additions show in both.
                        materialsByMaterialTypedId[materialDataForFollowingDimension.MaterialTypedId] = materialDataForFollowingDimension;
                    }
                }
            }
        }

        if (recipesAndSitesByMaterialTypedIdByDimensionId.Count > 0)
        {
            if (takeFutureDimensionsIntoAccount)
            {
                // With future dimensions counted, the starting dimension's map already holds the
                // data of every later dimension, so -1 points to that same dictionary.
                recipesAndSitesByMaterialTypedIdByDimensionId[-1] = recipesAndSitesByMaterialTypedIdByDimensionId[startingDimensionId];
            }
            else
            {
                // handle the fake dimension "-1" which has all content from all dimensions
                var recipesAndSitesByMaterialTypedId = new Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>();
                // Without forward merging, -1 becomes the union of all dimensions in list order. A
                // material's first occurrence is cloned as the base, and later occurrences are
                // merged into that clone, this time including their included formulas.
                foreach (var dimensionId in orderedListOfCurrentAndFutureDimensionIds)
                {
                    var sourceDict = recipesAndSitesByMaterialTypedIdByDimensionId.GetOrAddValueForKey(dimensionId, () => []);
                    foreach (var sourceKeyvaluePair in sourceDict)
                    {
                        var materialTypedId = sourceKeyvaluePair.Key;
                        var sourceMaterial = sourceKeyvaluePair.Value;

                        if (!recipesAndSitesByMaterialTypedId.ContainsKey(materialTypedId))
                        {
                            var clonedMaterial = sourceMaterial.Clone();
                            recipesAndSitesByMaterialTypedId[materialTypedId] = clonedMaterial;
                        }
                        else
                        {
                            var targetMaterial = recipesAndSitesByMaterialTypedId[materialTypedId];
                            if (TransferMaterialDimensionData(sourceMaterial, ref targetMaterial, cacheMaterialDataForIncludedFormulas, true))
                            {
                                recipesAndSitesByMaterialTypedId[materialTypedId] = targetMaterial;
                            }
                        }
                    }
                }

                recipesAndSitesByMaterialTypedIdByDimensionId[-1] = recipesAndSitesByMaterialTypedId;
            }
        }

        return recipesAndSitesByMaterialTypedIdByDimensionId;
    }

    /// <summary>
    /// Returns true only when targetMaterial was replaced by a new instance, which tells the caller
    /// to store it again. The set merges below mutate whichever object targetMaterial refers to
    /// after that step.
    /// </summary>
    private static bool TransferMaterialDimensionData(
        RecipeMultiblendMaterialForDimension sourceMaterial,
        ref RecipeMultiblendMaterialForDimension targetMaterial,
        bool cacheMaterialDataForIncludedFormulas,
        bool transferParticipatingIncludedFormulas)
    {
        var materialWithTransferedData = false;
        // First-dimension data moves only from an entry that has a main-level occurrence into one
        // that lacks it, so the first such source wins.
        if (cacheMaterialDataForIncludedFormulas && !targetMaterial.HasMainLevelOccurrence && sourceMaterial.HasMainLevelOccurrence)
        {
            targetMaterial = TransferFirstDimensionForMaterial(sourceMaterial, targetMaterial);
            materialWithTransferedData = true;
        }

        TransferParticipatingMainRecipes(sourceMaterial, targetMaterial);

        if (cacheMaterialDataForIncludedFormulas && transferParticipatingIncludedFormulas)
        {
            TransferParticipatingIncludedFormulas(sourceMaterial, targetMaterial);
        }

        return materialWithTransferedData;
    }

    private static RecipeMultiblendMaterialForDimension TransferFirstDimensionForMaterial(RecipeMultiblendMaterialForDimension sourceMaterial, RecipeMultiblendMaterialForDimension targetMaterial)
    {
        // Keeps the target's id and both participation sets, and takes the first dimension id and
        // project material from the source.
        return new RecipeMultiblendMaterialForDimension(
            targetMaterial.MaterialTypedId,
            sourceMaterial.FirstDimensionId,
            sourceMaterial.FirstProjectMaterial,
            targetMaterial.ParticipatingMainRecipeIdsWithSiteId,
            targetMaterial.ParticipatingIncludeTypedIdsWithSiteId);
    }

    private static void TransferParticipatingMainRecipes(RecipeMultiblendMaterialForDimension sourceMaterial, RecipeMultiblendMaterialForDimension targetMaterial)
    {
        if (sourceMaterial.ParticipatingMainRecipeIdsWithSiteId.IsNotNullOrEmpty())
        {
            // A target built without main recipes gets an empty set here. Being a hash set, it
            // ignores pairs that are already present.
            targetMaterial.ParticipatingMainRecipeIdsWithSiteId ??= new();
            targetMaterial.ParticipatingMainRecipeIdsWithSiteId.AddRange(sourceMaterial.ParticipatingMainRecipeIdsWithSiteId);
        }
    }

    private static void TransferParticipatingIncludedFormulas(RecipeMultiblendMaterialForDimension sourceMaterial, RecipeMultiblendMaterialForDimension targetMaterial)
    {
        if (sourceMaterial.ParticipatingIncludeTypedIdsWithSiteId.IsNotNullOrEmpty())
        {
            targetMaterial.ParticipatingIncludeTypedIdsWithSiteId ??= new();
            targetMaterial.ParticipatingIncludeTypedIdsWithSiteId.AddRange(sourceMaterial.ParticipatingIncludeTypedIdsWithSiteId);
        }
    }

    public async Task RebuildMaterialsCacheAndSyncGlobalConstraints(RecipeMultiblendSharedState sharedState, int currentDimensionId, RecipeMultiblendDimensionHelper dimensionHelper)
    {
        // The materials are reset before constraints are reapplied, so they are rebuilt from
        // current entity data.
        sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ResetMaterialsForDimensions();

        // The cache's own flag decides the scope. Counting the future means all dimensions from
        // the first dimension on; otherwise only the dimension passed in.
        var dimensionIds = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount
            ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId)
            : [currentDimensionId];
        foreach (var dimensionId in dimensionIds)
        {
            await EnsureGlobalConstraints(_entity, -1, dimensionId, dimensionHelper);
        }

        // The factor is what one base unit comes to in the unit system, and the global-dimension
        // constraints use it.
        var globalMassUnitFactor = (await UnitConverterFactory.BuildUnitConsumptionConverter(_businessServices)).ConvertValueFromBaseToUnitSystem(1);
        EnsureGlobalConstraintsForGlobalDimension(-1, globalMassUnitFactor);
    }

    private async Task<HashSet<(int SiteId, NorrorelTypedId MaterialTypedId)>> GetAllUsedSitesAndMaterials(int globalSiteId, int dimensionId, bool addIncludes)
    {
        // Only entries with a main-level occurrence are read. Included formulas add pairs only
        // when addIncludes is set, and only for those same entries.
        var recipesAndSitesByMaterialTypedId = await GetRecipesAndSitesByMaterialTypedId(dimensionId);
        var materialsWithSite = new HashSet<(int SiteId, NorrorelTypedId MaterialTypedId)>();
        if (recipesAndSitesByMaterialTypedId.IsNotNullOrEmpty())
        {
            foreach (var recipesAndSites in recipesAndSitesByMaterialTypedId.Values.Where(x => x.HasMainLevelOccurrence))
            {
                // The null-forgiving operator relies on a main-level entry always carrying a
                // main-recipe set.
                foreach (var recipe in recipesAndSites.ParticipatingMainRecipeIdsWithSiteId!)
                {
                    var siteAndMaterial = (recipe.SiteId, recipesAndSites.MaterialTypedId);
                    materialsWithSite.Add(siteAndMaterial);
                }

                if (addIncludes && recipesAndSites.ParticipatingIncludeTypedIdsWithSiteId.IsNotNullOrEmpty())
                {
                    foreach (var include in recipesAndSites.ParticipatingIncludeTypedIdsWithSiteId!)
                    {
                        var siteAndMaterial = (include.SiteId, recipesAndSites.MaterialTypedId);
                        materialsWithSite.Add(siteAndMaterial);
                    }
                }
            }
        }

        // When pairs span several sites, every material is also listed once for the global site.
        // Pairs (1, A), (2, A), (2, B) gain (global, A) and (global, B). With a single site,
        // nothing is added.
        var distinctSiteIdCount = materialsWithSite.Select(x => x.SiteId).Distinct().Count();
        if (distinctSiteIdCount > 1)
        {
            var materialsOnMasterSite = materialsWithSite.Select(x => x.MaterialTypedId).ToHashSet();
            materialsWithSite.AddRange(materialsOnMasterSite.Select(materialTypedId => (globalSiteId, materialTypedId)));
        }

        return materialsWithSite;
    }
}
