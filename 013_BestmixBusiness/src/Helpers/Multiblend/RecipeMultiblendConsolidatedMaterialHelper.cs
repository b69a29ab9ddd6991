/*
 * Finds where a material sits in a linked product's material tree, then reads that material's
 * visual consumption and composition from the dimension data. The node lookups use the tree stored
 * under the linked active product's typed id, and they only succeed when the main formula is a
 * recipe. The node ids they return feed the consumption methods, which look up first by product
 * node id and then by main recipe id. The composition methods read the material's entry in its
 * parent formula.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend
{
    public static class RecipeMultiblendConsolidatedMaterialHelper
    {
        /// <summary>
        /// Adds up the consumption over every node id that has a value for the main recipe. If none
        /// has a value, the result is null rather than 0, so "no data" stays distinct from zero.
        /// For example, values 2.5, missing and 1.5 give 4.0, while an empty list gives null.
        /// </summary>
        public static double? GetLinkedProductConsumption(List<int> correspondingNodeIds, int mainRecipeId, RecipeMultiblendDimensionData dimensionData)
        {
            double? result = null;
            foreach (var correspondingNodeId in correspondingNodeIds)
            {
                var productVconsumptionById = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId.GetValueForKey(correspondingNodeId);
                var recipeVconsumption = productVconsumptionById?.GetValueForKey(mainRecipeId);
                if (recipeVconsumption.HasValue)
                {
                    // Starts at 0 only on the first hit, because adding to a null nullable would
                    // leave the result null.
                    if (!result.HasValue)
                        result = 0;
                    result += recipeVconsumption;
                }
            }
            return result;
        }
        /// <summary>
        /// Single-node form with no summing: the ?. turns a null node-level lookup into a null
        /// result.
        /// </summary>
        public static double? GetLinkedProductConsumption(int correspondingNodeId, int mainRecipeId, RecipeMultiblendDimensionData dimensionData)
        {
            var productVconsumptionById = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId.GetValueForKey(correspondingNodeId);
            return productVconsumptionById?.GetValueForKey(mainRecipeId);
        }

        /// <summary>
        /// Works in two steps: it finds each node where the included formula occurs in the main
        /// tree, then searches under that node for the material. It collects one product node per
        /// include occurrence where the material is found, and returns an empty list if the main
        /// formula is not a recipe or the include has no match.
        /// </summary>
        public static List<int> GetCorrespondingNodeIdsFromInclude(NorrorelTypedId materialTypedId,
            NorrorelTypedId includedFormulaTypedId, FormulaData mainFormula, NorrorelTypedId linkedActiveProductTypedId,
            RecipeMultiblendDimensionData dimensionData)
        {
            var nodeIdsInMainFromInclude = new List<int>();
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[linkedActiveProductTypedId];
            if (mainFormula.IsRecipe && CompareFormulaDataHelper.TryGetNodeIdsOfCorrespondingMaterial(includedFormulaTypedId, materialTree, dimensionData.Formulas, out var correspondingNodeIds))
            {
                foreach (var correspondingNodeId in correspondingNodeIds)
                {
                    if (CompareFormulaDataHelper.TryGetNodeIdOfCorrespondingMaterial(materialTypedId, correspondingNodeId, materialTree, dimensionData.Formulas, out var productNodeId))
                    {
                        nodeIdsInMainFromInclude.Add(productNodeId);
                    }
                }
            }

            return nodeIdsInMainFromInclude;
        }

        public static bool TryGetCorrespondingNodeId(NorrorelTypedId materialTypedId, FormulaData mainFormula, NorrorelTypedId linkedActiveProductTypedId,
            RecipeMultiblendDimensionData dimensionData, out int nodeId)
        {
            // The -1 is only a placeholder; the bool result says whether nodeId is valid.
            nodeId = -1;
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[linkedActiveProductTypedId];
            // Passes 0 as the start node, where the include variant passes the include's node id.
            if (mainFormula.IsRecipe && CompareFormulaDataHelper.TryGetNodeIdOfCorrespondingMaterial(materialTypedId, 0, materialTree, dimensionData.Formulas, out var productNodeId))
            {
                nodeId = productNodeId;
                return true;
            }

            return false;
        }
        public static Bestmix.Domain.Blobs.CompositionValue GetLinkedProductComposition(int nodeId, NorrorelTypedId materialTypedId, 
            NorrorelTypedId linkedActiveProductTypedId, RecipeMultiblendDimensionData dimensionData)
        {
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[linkedActiveProductTypedId];
            // Only the first parent is used; First throws if the node has no parents.
            var parentNodeIds = materialTree.GetParentNodeIds(nodeId);
            var parentTypedId = materialTree.GetTypedIdForNodeId(parentNodeIds.First(), false);
            return GetLinkedProductComposition(materialTypedId, parentTypedId, dimensionData);
        }
        public static Bestmix.Domain.Blobs.CompositionValue GetLinkedProductComposition(NorrorelTypedId materialTypedId, NorrorelTypedId parentTypedId, RecipeMultiblendDimensionData dimensionData)
        {
            // Only the two visual fields are copied into a new CompositionValue, so its other
            // members keep their defaults.
            var parentComposition = dimensionData.Formulas[parentTypedId].Composition.Find(materialTypedId, false);
            return new Bestmix.Domain.Blobs.CompositionValue
            {
                VisualAmountAbsoluteFE = parentComposition.VisualAmountAbsoluteFE,
                VisualAmountPercentageFE = parentComposition.VisualAmountPercentageFE
            };
        }
    }
}
