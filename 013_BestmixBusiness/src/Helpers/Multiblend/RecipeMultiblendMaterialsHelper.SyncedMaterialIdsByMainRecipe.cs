/*
 * Computes, per dimension, how much of each ingredient is consumed by the main recipes whose
 * linked active products use it, with each amount tied to the site of the formula that consumes
 * it. The public method first collects, through TryAddProductRecipePairs, every (main recipe,
 * product) pair that uses each ingredient in a dimension. It then sums that dimension's node
 * consumptions into both a per-dimension dictionary and a cross-dimension one. The
 * synced-materials cache is filled before any lookup, and shared state supplies the dimensions,
 * formulas and material trees.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendMaterialsHelper
    {
        /// <summary>
        /// Gets for a given dimension how much consumption is shared by which main recipes.
        /// </summary>
        public async Task<Dictionary<NorrorelTypedId, Dictionary<int, double?>>> GetSyncedMaterialIdsByMainTypedIdAndMainRecipeId(int currentDimensionId)
        {
            await EnsureSyncedMaterialsCache();
            // The outer key is a dimension id, with -1 holding values accumulated over all
            // iterated dimensions. Each inner dictionary maps a material typed id to an int-keyed
            // map of consumptions, in which key -1 carries the running total.
            Dictionary<int, Dictionary<NorrorelTypedId, Dictionary<int, double?>>> resultByMainRecipeIdByMainRecipeIdByMaterialTypedId = [];
            // Created once, before the dimension loop, so every dimension adds into the same
            // cross-dimension entry.
            var resultByMainTypedId = resultByMainRecipeIdByMainRecipeIdByMaterialTypedId.GetOrAddValueForKey(-1, () => []);
            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
            int firstDimensionId = _sharedState.FirstDimensionId;
            List<int> iterateDimensionIds;
            if (!_entity.IsMultiDimension)
            {
                iterateDimensionIds = new List<int>(1) { firstDimensionId };
            }
            else
            {
                // For a multi-dimension entity, the walk runs from the first dimension through
                // every later one in order, not just the requested dimension.
                iterateDimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId);
            }
            var siteIdByMainFormulaId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.SiteIdByFormulaTypedId;
            foreach (int dimensionId in iterateDimensionIds)
            {
                var dimensionData = await _sharedState.Dimensions.GetDimensionData(dimensionId);
                var mainRecipeIdsParticipatingInDimension = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.MainRecipeIdsThatParticipateByDimensionId.GetValueForKey(dimensionId);
                // Phase one of each dimension: group the (main recipe, product) pairs by the
                // ingredient they use, so that phase two can visit each ingredient once per pair.
                var productsWithRecipesByMaterialTypedId = new Dictionary<NorrorelTypedId, List<(NorrorelTypedId MainRecipeTypedId, NorrorelTypedId ProductTypedId)>>();
                foreach (var mainRecipeId in mainRecipeIdsParticipatingInDimension)
                {
                    // Main recipes without a linked active product in this dimension contribute
                    // nothing.
                    if (_sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainRecipeId, dimensionId, out var activeProduct))
                    {
                        var mainRecipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);
                        var productTypedId = activeProduct.GetTypedId();
                        dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[productTypedId].GetMaterialTypedIds()
                        .Where(typedId => typedId.IsIngredient())
                        .ForEach(materialTypedId => TryAddProductRecipePairs(productsWithRecipesByMaterialTypedId, materialTypedId, mainRecipeTypedId, productTypedId));
                    }
                }
                Dictionary<NorrorelTypedId, Dictionary<int, double?>> resultByMainRecipeIdByMaterialTypedIdForCurrentDimension = resultByMainRecipeIdByMainRecipeIdByMaterialTypedId.GetOrAddValueForKey(dimensionId, () => []);
                foreach ((NorrorelTypedId productMaterialsForCurrentProduct, List<(NorrorelTypedId MainRecipeTypedId, NorrorelTypedId ProductTypedId)> recipesWithThisProductInMaterials) in productsWithRecipesByMaterialTypedId)
                {
                    foreach ((NorrorelTypedId relatedMainRecipe, NorrorelTypedId product) in recipesWithThisProductInMaterials)
                    {
                        // Each pair writes to two targets: the cross-dimension entry and this
                        // dimension's entry for the same material.
                        var resultForCurrentRecipe = resultByMainTypedId.GetOrAddValueForKey(productMaterialsForCurrentProduct, () => []);
                        var resultForRelatedRecipe = resultByMainRecipeIdByMaterialTypedIdForCurrentDimension.GetOrAddValueForKey(productMaterialsForCurrentProduct, () => []);
                        // A product material is re-keyed to its corresponding material in the
                        // related recipe's tree when one is found, so matching materials share one
                        // entry. When no match is found, the original key stays.
                        if (productMaterialsForCurrentProduct.IsProduct())
                        {
                            var materialTreeOfRelatedRecipe = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[relatedMainRecipe];
                            if (CompareFormulaDataHelper.TryGetTypedIdOfCorrespondingMaterial(productMaterialsForCurrentProduct, 0, materialTreeOfRelatedRecipe, dimensionData.Formulas, out NorrorelTypedId correspondingMaterialTypedId))
                            {
                                resultForCurrentRecipe = resultByMainTypedId.GetOrAddValueForKey(correspondingMaterialTypedId, () => []);
                                resultForRelatedRecipe = resultByMainRecipeIdByMaterialTypedIdForCurrentDimension.GetOrAddValueForKey(correspondingMaterialTypedId, () => []);
                            }
                        }
                        // Key -1 holds the running total. It is null until a first amount is
                        // recorded, because a missing key yields the default of double?.
                        double? totalConsumptionOfCurrentRecipe = resultForCurrentRecipe.GetValueOrDefault(-1);
                        double? totalConsumptionOfRelatedRecipe = resultForRelatedRecipe.GetValueOrDefault(-1);
                        var productMaterialsForProduct = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[product];
                        List<int> nodeIdSByMaterialTypedId = null;
                        // A material can occur at several nodes of the product's tree, and each
                        // node that has a consumption is added.
                        if (productMaterialsForProduct.TryGetNodeIdsForTypedId(productMaterialsForCurrentProduct, out nodeIdSByMaterialTypedId))
                        {
                            foreach (int nodeId in nodeIdSByMaterialTypedId)
                            {
                                var nodeConsumptionsByMainRecipeId = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId.GetValueForKey(nodeId);
                                // The nodes are looked up by main recipe id, so only the related
                                // recipe's share of the node is taken. When that share is null,
                                // the node is skipped.
                                double? consumptionInRecipes = nodeConsumptionsByMainRecipeId?.GetValueForKey(relatedMainRecipe.Id);
                                if (consumptionInRecipes != null)
                                {
                                    // The first parent of the material node is taken as the
                                    // consuming formula, and that formula's site id is passed on.
                                    int parentFormulaNodeId = productMaterialsForProduct.GetParentNodeIds(nodeId).First();
                                    var parentFormulaTypedId = productMaterialsForProduct.GetTypedIdForNodeId(parentFormulaNodeId);
                                    var siteIdOfParentFormula = dimensionData.Formulas[parentFormulaTypedId].SiteId;

                                    // The totals are passed by ref so that the amounts from
                                    // successive nodes accumulate before the totals are stored.
                                    UpdateConsumption(siteIdOfParentFormula, consumptionInRecipes, resultForCurrentRecipe, resultForRelatedRecipe, ref totalConsumptionOfCurrentRecipe, ref totalConsumptionOfRelatedRecipe);
                                }
                            }
                        }
                        // The totals are written back even when no node added anything, so every
                        // visited material ends up with a -1 entry, which may be null.
                        resultForCurrentRecipe[-1] = totalConsumptionOfCurrentRecipe;
                        resultForRelatedRecipe[-1] = totalConsumptionOfRelatedRecipe;
                    }
                }
            }
            // Only the entry for the requested dimension is returned; the other dimensions are
            // computed because the cross-dimension entry spans them.
            return resultByMainRecipeIdByMainRecipeIdByMaterialTypedId.GetValueForKey(currentDimensionId);
        }

        /// <summary>
        /// Records that the material is used by the product linked to the main recipe; a pair already
        /// listed for the material is not added twice.
        /// </summary>
        private static void TryAddProductRecipePairs(Dictionary<NorrorelTypedId, List<(NorrorelTypedId MainRecipeTypedId, NorrorelTypedId ProductTypedId)>> productsWithRecipesByMaterialTypedId,
            NorrorelTypedId materialTypedId, NorrorelTypedId mainRecipeTypedId, NorrorelTypedId productTypedId)
        {
            // The list for a material is created on first use. For example, adding (R1, P1) twice
            // for material M leaves a single pair, while adding (R2, P2) for M appends a second
            // pair.
            var pairs = productsWithRecipesByMaterialTypedId.GetOrAddValueForKey(materialTypedId, () => []);
            if (!pairs.Contains((mainRecipeTypedId, productTypedId)))
            {
                pairs.Add((mainRecipeTypedId, productTypedId));
            }
        }
    }
}
