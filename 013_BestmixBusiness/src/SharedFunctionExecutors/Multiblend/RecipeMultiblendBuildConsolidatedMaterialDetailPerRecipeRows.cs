/*
 * Builds the per-formula detail rows for one consolidated material in the current dimension, for
 * the recipe multiblend screen. Execute reads the material from the JSON argument, syncs the
 * client-side shared state, and takes the main formulas of the dimension's project whose recipes
 * participate in the forecast. For each main formula it finds the formulas (main or included) that
 * hold the material in its material tree and keeps one row per formula typed id in a dictionary.
 * The rows share that dictionary across main formulas. Composition and linked-product composition
 * are set once per row, while consumption and linked-product consumption are added for every main
 * recipe and node.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Helpers;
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
using Bestmix.Domain.DomainTypes;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows), false)]
public class RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Builds one row per formula (main recipe or include) that holds the consolidated material in
    /// the current dimension; the consumption of a row is summed over the main recipes using it.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // The argument is deserialised from args.Json, and the check after it gives a readable
        // failure when the JSON yields null.
        var arg = args.Json!.FromJson<RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRowsArg>()!;
        Ensure.That(arg != null, "SharedFunction RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows requires RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRowsArg");
        var materialTypedId = arg.MaterialTypedId;

        // The sync runs first because the dimension lookups below use the WithoutSyncData
        // variants.
        await sharedState.SyncDataForOptimization();

        var guiDimensionId = sharedState.CurrentDimensionId;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // The GUI dimension id keys the shared-state lookups, while the mapped id selects the
        // project formulas.
        var dimensionIdForData = dimensionHelper.GetMappedDimensionId(guiDimensionId);
        var dimensionData = await sharedState.Dimensions.GetDimensionData(guiDimensionId);
        var forecastList = dimensionData.ForecastList;
        var checkCompareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);

        var unitConverterCompositionService = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // The converted value of 0.01 is passed both to each new row and to every per-node
        // consumption calculation, so all rows use the same factor.
        var factorVisualAmountAbsoluteMain = unitConverterCompositionService.ConvertValueFromUnitSystemToBase(0.01);

        var projectFormulaIds = dimensionHelper.GetProjectFormulas(dimensionIdForData).Select(x => x.Id).ToList();
        var mainFormulas = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, guiDimensionId, projectFormulaIds);
        var recipeIdsThatParticipate = new MultiblendForecastHelper(Entity, forecastList).GetMainRecipeIdsThatParticipate(guiDimensionId, false, false);
        // Main formulas whose recipe does not take part in the forecast for this dimension are
        // dropped before any row is built.
        mainFormulas.RemoveAll(formula => !recipeIdsThatParticipate.Contains(formula.RecipeId));

        // Without the previous-solution setting this stays null, and the null-conditional lookups
        // below then give null previous compositions and consumptions.
        var compareWithPreviousSolutionDataByFormulaIdBySite = Entity.CompareWithPreviousSolution
            ? sharedState.PreviousSolutionData.PreviousSolutionFormulaComposition.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId.GetValueForKey(guiDimensionId)
            : null;

        var formulaDataHelper = new FormulaDataHelper(BusinessServices);
        var rowsByFormulaTypedId = new Dictionary<NorrorelTypedId, RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow>();
        // Records per formula whether a linked product composition has already been set, so later
        // main formulas only add linked consumption.
        var linkedProductProcessedByFormulaTypedId = new Dictionary<NorrorelTypedId, bool>();

        foreach (var mainFormula in mainFormulas)
        {
            var mainFormulaTypedId = mainFormula.Model.TypedId;
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
            // Main formulas without a material tree, or whose tree does not contain the material,
            // contribute no rows.
            if (materialTree == null || !materialTree.TryGetNodeIdsForTypedId(materialTypedId, out var materialNodeIds))
            {
                continue;
            }

            var forecast = forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormula.RecipeId);
            var previousSolutionMainFormulaCompositionValues = compareWithPreviousSolutionDataByFormulaIdBySite?.GetValueForKey(mainFormula.SiteId)?.GetValueForKey(mainFormula.GetTypedId());
            // The main formula's own constraint on the material decides the fourth row constructor
            // argument when the row is for an included formula.
            var mainMaterialConstraint = mainFormula.MaterialConstraints.Find(materialTypedId, arg.IsConcentrate);

            FormulaData? linkedActiveProduct = null;
            // When the main formula is itself a product it is its own linked product; the
            // assignment inside the condition sets linkedActiveProduct and the non-null test then
            // holds, since mainFormula was already dereferenced above. Otherwise the shared state
            // is asked for the linked active product. Both paths are skipped unless production
            // comparison is allowed.
            var hasLinkedActiveProduct = checkCompareWithProduction
                && (mainFormula.IsProduct
                    ? (linkedActiveProduct = mainFormula) != null
                    : sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, guiDimensionId, out linkedActiveProduct) && linkedActiveProduct != null);

            // The formula holding a node is its nearest parent node, or the main formula on the main level.
            var includedFormulaTypedIds = materialNodeIds
                .Select(nodeId => materialTree.GetParentNodeIds(nodeId).FirstOrDefault())
                .Select(parentNodeId => parentNodeId > 0 ? materialTree.GetTypedIdForNodeId(parentNodeId) : mainFormulaTypedId)
                .Distinct();

            foreach (var includedFormulaTypedId in includedFormulaTypedIds)
            {
                var isMainLevel = includedFormulaTypedId == mainFormulaTypedId;
                var includedFormula = isMainLevel ? mainFormula : dimensionData.Formulas.GetValueForKey(includedFormulaTypedId);
                if (includedFormula == null)
                {
                    // An included formula missing from the dimension data is skipped without a
                    // row.
                    continue;
                }

                // A formula without a composition entry for the material gets an empty composition
                // value, so the row can still be built.
                var compositionValue = includedFormula.Composition.Find(materialTypedId, arg.IsConcentrate) ?? new CompositionValue(materialTypedId, arg.IsConcentrate);
                var materialConstraint = includedFormula.MaterialConstraints.Find(materialTypedId, arg.IsConcentrate);

                // The composition of a row is taken from the first main recipe that uses the formula.
                var wasFirstIncludeProcessed = rowsByFormulaTypedId.TryGetValue(includedFormulaTypedId, out var row);
                if (!wasFirstIncludeProcessed)
                {
                    row = new RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow(includedFormulaTypedId, includedFormula.IsPercentual, isMainLevel,
                            !isMainLevel && mainMaterialConstraint != null, factorVisualAmountAbsoluteMain)
                        .SetFormula(includedFormula);
                    rowsByFormulaTypedId.Add(includedFormulaTypedId, row);
                }

                // The token is computed per main formula and included formula pair and is passed
                // to the row only with the composition, so only the first pair's token takes
                // effect on a row.
                var constraintTypeFilterToken = formulaDataHelper.CreateConstraintTypeFilterToken(isMainLevel, mainFormula, includedFormula);
                // The main formula's IsPercentual and recipe id are passed, not the included
                // formula's, because consumption is driven by the main recipe's forecast.
                HydrateMaterialDetailPerRecipeRow(row!, materialTypedId, includedFormulaTypedId, compositionValue, materialConstraint, mainFormula, mainFormula.RecipeId,
                    mainFormula.IsPercentual, constraintTypeFilterToken, factorVisualAmountAbsoluteMain, wasFirstIncludeProcessed, forecast, dimensionData,
                    previousSolutionMainFormulaCompositionValues);

                if (hasLinkedActiveProduct)
                {
                    // The flag is read, updated by reference and written back, so the linked
                    // product composition is set once per formula across all main formulas.
                    var wasFirstLinkedProductProcessed = linkedProductProcessedByFormulaTypedId.GetValueForKey(includedFormulaTypedId);
                    HydrateMaterialDetailPerRecipeRowWithLinkedProductData(row!, materialTypedId, includedFormulaTypedId, mainFormula, mainFormula.RecipeId, dimensionData,
                        linkedActiveProduct!, ref wasFirstLinkedProductProcessed);
                    linkedProductProcessedByFormulaTypedId[includedFormulaTypedId] = wasFirstLinkedProductProcessed;
                }
            }
        }

        // Row order follows the dictionary's values, that is the order in which formulas were
        // first met.
        return FunctionResponse.Ok(new RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection(rowsByFormulaTypedId.Values));
    }

    /// <summary>
    /// Adds one main recipe's contribution to a row. It finds the nodes of the material directly
    /// under the given formula in that main formula's tree, records them under the main recipe id,
    /// and sums their consumption into the row. Composition and previous-solution composition are
    /// only written when the row was new for this call.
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
        // The node list for a main recipe is created on first use and appended to afterwards.
        var nodeIdsForMainRecipe = materialDetailPerRecipeRow.NodeIdsByMainRecipeId.GetOrAddValueForKey(mainRecipeId, () => new List<int>());

        foreach (var nodeId in nodeIds)
        {
            PreviousSolutionFormulaComposition? previousSolutionComposition = previousSolutionMainFormulaCompositionValues?.CompositionValuesByNodeId?.GetValueForKey(nodeId);
            var visualAmountsMain = visualAmountsMainByNodeId.GetValueForKey(nodeId);

            if (!wasFirstIncludeProcessed)
            {
                materialDetailPerRecipeRow.SetCompositionValueWithConstraint(compositionValue, visualAmountsMain, materialConstraint, constraintTypeFilterToken)
                    .SetPreviousSolutionCompositionValues(previousSolutionComposition);
            }

            nodeIdsForMainRecipe.Add(nodeId);

            // Consumption for a node uses the forecast, the node's visual amounts, both
            // evaporation factors and the unit factor. Summing it over nodes and main recipes
            // gives the row's total.
            var consumption = RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(forecast, visualAmountsMain, isPercentual, mainFormula.EvaporationFactor,
                visualAmountsMain.EvaporationFactorParent, factorVisualAmountAbsoluteMain);

            // Previous consumption is null when there is no previous-solution data for the node.
            materialDetailPerRecipeRow.AddConsumption(consumption)
                .AddPreviousConsumption(previousSolutionComposition?.VisualConsumption);
        }
    }

    /// <summary>
    /// Adds linked product consumption for a main recipe when the linked product has nodes matching
    /// the material under the given formula. With no matching nodes it changes neither the row nor
    /// the flag.
    /// </summary>
    private static void HydrateMaterialDetailPerRecipeRowWithLinkedProductData(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow materialDetailPerRecipeRow, NorrorelTypedId materialTypedId,
        NorrorelTypedId includedFormulaTypedId, FormulaData mainFormula, int mainRecipeId, RecipeMultiblendDimensionData dimensionData, FormulaData linkedActiveProduct,
        ref bool wasFirstLinkedProductProcessed)
    {
        var linkedProductTypedId = linkedActiveProduct.GetTypedId();
        var correspondingNodeIds = RecipeMultiblendConsolidatedMaterialHelper.GetCorrespondingNodeIdsFromInclude(materialTypedId, includedFormulaTypedId, mainFormula, linkedProductTypedId, dimensionData);

        if (correspondingNodeIds.Any())
        {
            var linkedProductConsumption = RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductConsumption(correspondingNodeIds, mainRecipeId, dimensionData);
            materialDetailPerRecipeRow.AddLinkedProductConsumption(linkedProductConsumption);

            if (!wasFirstLinkedProductProcessed)
            {
                // Only the first matching node supplies the composition, and the flag is then set
                // so later main formulas skip this step.
                var linkedProductComposition = RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductComposition(correspondingNodeIds.First(), materialTypedId, linkedProductTypedId, dimensionData);
                materialDetailPerRecipeRow.SetLinkedProductComposition(linkedProductComposition);
                wasFirstLinkedProductProcessed = true;
            }
        }
    }
}
