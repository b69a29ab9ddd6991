namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain;
using Bestmix.Domain.Dtos;
using System.Collections.Concurrent;
using Bestmix.Domain.Enums;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows), false)]
public class RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Fills one detail row from every node of the material under the given include in the main
    /// formula's material tree.
    /// </summary>
    private static void HydrateMaterialDetailPerRecipeRow(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow materialDetailPerRecipeRow, NorrorelTypedId materialTypedId, NorrorelTypedId includedFormulaTypedId,
        CompositionValue compositionValue, MaterialConstraint materialConstraint, FormulaData mainFormula, int mainRecipeId, bool isPercentual, string constraintTypeFilterToken,
        double? factorVisualAmountAbsoluteMain, bool wasFirstIncludeProcessed, ForecastValue forecast, RecipeMultiblendDimensionData dimensionData,
        RecipeMultiblendPreviousSolutionFormulaCompositionValues previousSolutionMainFormulaCompositionValues)
    {
        var mainFormulaTypedId = mainFormula.Model.TypedId;
        var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
        var visualAmountsMainByNodeId = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
        var nodeIds = materialTree.GetNodeIdsForMaterialInParent(materialTypedId, includedFormulaTypedId);
        // The node list is shared per main recipe, so repeated calls append to the same list
        // rather than replace it.
        var nodeIdsForMainRecipe = materialDetailPerRecipeRow.NodeIdsByMainRecipeId.GetOrAddValueForKey(mainRecipeId, () => new List<int>());

        foreach (var nodeId in nodeIds)
        {
            PreviousSolutionFormulaComposition? previousSolutionComposition = previousSolutionMainFormulaCompositionValues?.CompositionValuesByNodeId?.GetValueForKey(nodeId);
            var visualAmountsMain = visualAmountsMainByNodeId.GetValueForKey(nodeId);

            // Composition and previous-solution values are set only while the first include is
            // processed; later includes add consumption only.
            if (!wasFirstIncludeProcessed)
            {
                materialDetailPerRecipeRow.SetCompositionValueWithConstraint(compositionValue, visualAmountsMain, materialConstraint, constraintTypeFilterToken)
                    .SetPreviousSolutionCompositionValues(previousSolutionComposition);
            }

            nodeIdsForMainRecipe.Add(nodeId);

            // Consumption is computed per node and summed, so a material placed on several nodes
            // counts once for each node.
            var consumption = RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(forecast, visualAmountsMain, isPercentual, mainFormula.EvaporationFactor,
                visualAmountsMain.EvaporationFactorParent, factorVisualAmountAbsoluteMain);

            materialDetailPerRecipeRow.AddConsumption(consumption)
                .AddPreviousConsumption(previousSolutionComposition?.VisualConsumption);
        }
    }

    /// <summary>
    /// Adds linked-product consumption for the include; the composition is taken once, from the
    /// first matching linked product.
    /// </summary>
    private static void HydrateMaterialDetailPerRecipeRowWithLinkedProductData(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow materialDetailPerRecipeRow, NorrorelTypedId materialTypedId,
        NorrorelTypedId includedFormulaTypedId, FormulaData mainFormula, int mainRecipeId, RecipeMultiblendDimensionData dimensionData, FormulaData linkedActiveProduct,
        ref bool wasFirstLinkedProductProcessed)
    {
        var linkedProductTypedId = linkedActiveProduct.GetTypedId();
        var correspondingNodeIds = RecipeMultiblendConsolidatedMaterialHelper.GetCorrespondingNodeIdsFromInclude(materialTypedId, includedFormulaTypedId, mainFormula, linkedProductTypedId, dimensionData);

        // When no node matches, the row stays unchanged and the flag stays false, so a later
        // linked product can still supply the composition.
        if (correspondingNodeIds.Any())
        {
            var linkedProductConsumption = RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductConsumption(correspondingNodeIds, mainRecipeId, dimensionData);
            materialDetailPerRecipeRow.AddLinkedProductConsumption(linkedProductConsumption);

            if (!wasFirstLinkedProductProcessed)
            {
                // Only the first corresponding node supplies the composition; later nodes add
                // consumption only.
                var linkedProductComposition = RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductComposition(correspondingNodeIds.First(), materialTypedId, linkedProductTypedId, dimensionData);
                materialDetailPerRecipeRow.SetLinkedProductComposition(linkedProductComposition);
                // The flag is passed by ref so that the caller's later calls skip setting the
                // composition.
                wasFirstLinkedProductProcessed = true;
            }
        }
    }
}
