/*
 * Builds the material-consumption detail rows for one material across the recipes of the current
 * GUI dimension of a multiblend, and returns them in an Ok response. It runs client side on the
 * shared state passed through the arguments, syncs that state, and resolves the material in the
 * mapped data dimension. It then collects the main formulas of participating recipes that use the
 * material, initializes any stale consumption models, and adds a row for each formula that
 * constrains the material or is a product. When compare-with-production is allowed, each row also
 * gets values from the recipe's linked active product, and participating recipes without such a
 * row get product-only rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows")]
public class RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// The result can be an empty collection, for example when the material is missing or comes
    /// from a future dimension and compare-with-production is off. Rows are added in formula order
    /// first, then in the order of the product-only recipes.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows requires RecipeMultiblendSharedState");

        // The cast follows the client-context and null checks, since only a client-side caller can
        // hand over the live shared state object.
        var recipeMultiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var arg = args.Json!.FromJson<RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg>()!;

        Ensure.That(arg != null, "SharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows requires RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg");

        var rows = new RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection();

        // Runs before any lookups. The later calls named WithoutSyncData read shared-state
        // dimensions and linked products as they stand after this sync.
        await recipeMultiblendSharedState.SyncDataForOptimization();

        // Two dimension ids are in play. The GUI id is used for shared-state lookups (dimension
        // data, formulas, forecasts), while the mapped id is used for the material domain key and
        // the project formulas.
        var guiDimensionId = recipeMultiblendSharedState.CurrentDimensionId;

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var dimensionIdForData = dimensionHelper.GetMappedDimensionId(guiDimensionId);
        var dimensionData = await recipeMultiblendSharedState.Dimensions.GetDimensionData(guiDimensionId);
        var checkCompareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);

        // Holds the recipe ids that received a formulation row. The compare-with-production block
        // subtracts them to find recipes that still need a product-only row.
        var materialReferenceIds = new HashSet<int>();

        // The key combines typed id, concentrate flag and mapped dimension, so a concentrate
        // variant of the same material resolves to a different entry.
        var domainKey = new FormulaProjectMaterial(arg.MaterialTypedId, arg.IsConcentrate, dimensionIdForData).DomainKey;
        var material = Entity.Materials.GetByDomainKey(domainKey);

        // A missing material or one flagged FromFutureDimension skips all formulation rows. The
        // compare-with-production block further down still runs in that case.
        if (material != null && !material.FromFutureDimension)
        {
            var formulaIdsOfMaterial = material.Formulas;

            var projectFormulasOfDimension = dimensionHelper.GetProjectFormulas(dimensionIdForData);
            // Keeps the ids of this dimension's project formulas that the material lists. For
            // example, project formulas 1, 2, 3 and material formulas 2, 3, 7 give [2, 3].
            var usedFormulaIds = projectFormulasOfDimension
                .Join(formulaIdsOfMaterial, formula => formula.Id, formulaId => formulaId, (formula, formulaId) => formula.Id)
                .ToList();

            var forecastList = dimensionData.ForecastList;

            var unitConverterService = new CostPerUnitHelper(BusinessServices.WorkingDataSet);
            var unitConverterCompositionService = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices); // Not needed here (minimum weight not containing percent)
            // A value of 0.01 in the active composition unit system, converted to base units. It
            // is passed to every row as its minimum use.
            var minimumUsePercent = unitConverterCompositionService.ConvertValueFromUnitSystemToBase(0.01);

            var formulaDatas = recipeMultiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, guiDimensionId, usedFormulaIds);

            var forecastHelper = new MultiblendForecastHelper(Entity, forecastList);
            var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(guiDimensionId, false, false);
            // Filters in place, so from here on only formulas of recipes that participate in this
            // dimension's forecast are considered.
            formulaDatas.RemoveAll(formula => !recipeIdsThatParticipate.Contains(formula.RecipeId));

            // Formulas whose consumption-model phase is still dirty are initialized together in
            // one call before any row reads their model.
            var uninitialisedFormulas = formulaDatas.Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.ConsumptionModel)).ToList();

            if (uninitialisedFormulas.Any())
            {
                await new FormulaDataHelper(BusinessServices)
                    .InitializeRecipeModelsConsumption(Entity, guiDimensionId, uninitialisedFormulas, dimensionData.ForecastList,
                        dimensionData.Formulas,
                        recipeMultiblendSharedState.GlobalFormulaRelatedData,
                        dimensionData.DimensionFormulaRelatedData,
                        recipeMultiblendSharedState.ExternalConstraintsById,
                        recipeMultiblendSharedState.INutrientsById);
            }

            // Since SyncDataForOptimization was called only linked products of active products were loaded
            // also make sure to sync model for non active ones
            var compareWithPreviousSolutionDataByFormulaIdBySite = Entity.CompareWithPreviousSolution
                ? recipeMultiblendSharedState.PreviousSolutionData.PreviousSolutionFormulaComposition.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId.GetValueForKey(guiDimensionId)
                : null;

            // Maps a recipe id to its linked active product; a product formula maps to itself.
            // Because Add is used, each RecipeId may occur only once among formulaDatas, or the
            // dictionary throws.
            var linkedActiveProductFormulaDataByRecipeId = new Dictionary<int, FormulaData>();
            if (checkCompareWithProduction)
            {
                var linkedFormulaHelper = new FormulaDataHelper(BusinessServices);
                foreach (var formula in formulaDatas)
                {
                    bool linkedActiveProductFound = false;

                    FormulaData linkedActiveProductFormulaData;
                    if (formula.IsProduct)
                    {
                        linkedActiveProductFormulaData = formula;
                        linkedActiveProductFound = true;
                    }
                    else if (recipeMultiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(formula.Id, guiDimensionId, out linkedActiveProductFormulaData))
                    {
                        linkedActiveProductFound = true;
                    }

                    if (linkedActiveProductFound)
                    {
                        // The linked product may not be one of formulaDatas, so its consumption
                        // model is initialized separately, one product per call, when it is still
                        // dirty.
                        if (linkedActiveProductFormulaData.InitializationPhase.IsDirty(FormulaInitializationPhase.ConsumptionModel))
                        {
                            await linkedFormulaHelper.InitializeRecipeModelsConsumption(
                                Entity,
                                guiDimensionId,
                                [linkedActiveProductFormulaData],
                                dimensionData.ForecastList,
                                dimensionData.Formulas,
                                recipeMultiblendSharedState.GlobalFormulaRelatedData,
                                dimensionData.DimensionFormulaRelatedData,
                                recipeMultiblendSharedState.ExternalConstraintsById,
                                recipeMultiblendSharedState.INutrientsById);
                        }

                        linkedActiveProductFormulaDataByRecipeId.Add(formula.RecipeId, linkedActiveProductFormulaData);
                    }
                }
            }

            // Keyed by formula typed id. The value is null for a formula without swing
            // constraints, otherwise it maps material typed id to that material's constraint.
            // Duplicate keys at either level would throw.
            var swingConstraintsByMaterialTypedIdByFormulaTypedId = formulaDatas.ToDictionary(
                x => x.Model.TypedId,
                x => x.SwingConstraints?.MaterialConstraints.ToDictionary(c => c.MaterialTypedId));

            double? batchWeightToDisplayFactor = null;
            // The shared display factor is only computed when at least one formula has swing
            // constraints; otherwise it stays null.
            if (swingConstraintsByMaterialTypedIdByFormulaTypedId.Values.Any(x => x != null))
            {
                // Apply composition display factor for min from copied min-max constraint
                var workingDataSet = new WorkingDataSet(Context);
                var displayTypeName = workingDataSet.CompositionDisplayTypeNameOverride ?? workingDataSet.CompositionDisplayTypeName;
                batchWeightToDisplayFactor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(Entity, displayTypeName);
            }

            var materialDomainKey = material.CreateMaterialDomainKey();
            foreach (var formula in formulaDatas)
            {
                var isPercentual = formula.IsPercentual;
                // Looked up by recipe domain type and recipe id; it is null when the forecast has
                // no value for the recipe.
                var forecastValue = forecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, formula.RecipeId);

                var recipeFormulaTypeFilterToken = new FormulaDataHelper(BusinessServices)
                    .CreateConstraintTypeFilterToken(true, formula, formula);

                var constraint = formula?.MaterialConstraints.GetByDomainKey(materialDomainKey);

                // The product branch uses an empty composition value for the requested material,
                // so a product can show a column even when no recipe formulates the material.
                if (constraint != null || formula.IsProduct) // allow product only colums for those materials that are not formulation material for any recipe
                {
                    var compositionValue = formula.Composition.GetByDomainKey(materialDomainKey)
                        ?? new CompositionValue(arg.MaterialTypedId, arg.IsConcentrate); // Material is not used in the recipe - because only product

                    CompositionValue? productCompositionValue = null;
                    double? visualProductConsumption = null;

                    // Linked product values are only filled when the material has a corresponding
                    // node in the product's tree. Otherwise both stay null and the row shows no
                    // product data.
                    if (checkCompareWithProduction && linkedActiveProductFormulaDataByRecipeId.TryGetValue(formula.RecipeId, out var linkedActiveProductFormulaData))
                    {
                        var productTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[linkedActiveProductFormulaData.Model.TypedId];
                        if (CompareFormulaDataHelper.TryGetNodeIdOfCorrespondingMaterial(arg.MaterialTypedId, 0, productTree, dimensionData.Formulas, out var productNodeId))
                        {
                            AssignLinkedProductValues(productTree.GetTypedIdForNodeId(productNodeId), productNodeId, arg.IsConcentrate, formula.RecipeId, linkedActiveProductFormulaDataByRecipeId, dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId, out productCompositionValue, out visualProductConsumption);
                        }
                    }

                    var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(formula.Model.TypedId);
                    var visualAmountsByNodeId = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(formula.Model.TypedId);
                    // The material's main-level node in this formula's tree selects the visual
                    // amounts, and is the node id used for the row and for previous-solution
                    // values.
                    var mainNodeId = materialTree.GetMainLevelNodeIdForTypedId(compositionValue.MaterialTypedId);
                    var visualAmounts = visualAmountsByNodeId.GetValueForKey(mainNodeId);

                    var materialConstraintsByMaterialTypedId = swingConstraintsByMaterialTypedIdByFormulaTypedId.GetValueForKey(formula.Model.TypedId);
                    var constraintForMaterial = materialConstraintsByMaterialTypedId?.GetValueForKey(compositionValue.MaterialTypedId);

                    // Returns null whenever compare-with-previous-solution is off, or the site,
                    // formula or node has no stored values.
                    var previouslySolutionVisualValuesBySiteId = GetPreviousSolutionVisualValues(formula, compareWithPreviousSolutionDataByFormulaIdBySite, mainNodeId);

                    // The visual standard cost is refreshed from the constraint's cost unit and
                    // the recipe forecast before the row is built from that constraint.
                    constraint?.VisualStdCostPerUnit = unitConverterService.CalculateVisualStdCostPerUnit(
                        constraint.VisualCostUnit,
                        forecastValue?.VisualValue);

                    var row = new RecipeMultiblendMaterialConsumptionDetailPerRecipeRow(
                            formula.Model.TypedId,
                            mainNodeId,
                            forecastValue?.VisualValue,
                            isPercentual,
                            minimumUsePercent)
                        {
                            HasAbsoluteComposition = formula.HasAbsoluteComposition,
                            HasValidReferenceNutrientAndValue = formula.HasValidReferenceNutrientAndValue,
                            HasEvaporation = Math.Abs(formula.EvaporationFactor - 1) > 0.000_01
                        }
                        .SetFormula(formula)
                        .SetCompositionValueWithConstraint(compositionValue, visualAmounts, constraint, recipeFormulaTypeFilterToken, previouslySolutionVisualValuesBySiteId)
                        .SetLinkedProductCompositionValue(productCompositionValue, visualProductConsumption);

                    // With the Multiblend batch weight source, the factor computed once above is
                    // used (null if no formula has swing constraints). Any other source asks for
                    // the factor of the individual formula.
                    var materialSwingConstraintRow = row.SetMaterialSwingConstraint(constraintForMaterial, Entity.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name
                        ? batchWeightToDisplayFactor
                        : FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(formula)); // Since ratio factor is applied to min values to display them, also the pallet factor needs to be applied to the visual consumption. For multiblends this is deactivated - keep unset (null)

                    // When the forecast list id is -3 the row keeps no forecast value. Otherwise
                    // the forecast is looked up by the row's formula type name and id.
                    if (dimensionData.ForecastList?.Id != -3)
                    {
                        materialSwingConstraintRow.VisualForecastValue = dimensionData.ForecastList?.ForecastValues.Find(materialSwingConstraintRow.FormulaTypeName, materialSwingConstraintRow.FormulaTypedId.Id)?.VisualValue;
                    }

                    rows.Add(materialSwingConstraintRow);

                    // Marks the recipe as covered so the product-only pass below skips it.
                    materialReferenceIds.Add(formula.RecipeId);
                }
            }
        }

        if (checkCompareWithProduction)
        {
            // All recipes that have no formulation on this particular material (for this dimension). Thus, can only show product and consumption percentage, now.
            var materialTypedIdOfCurrentRow = arg.MaterialTypedId;

            // Participating recipes are derived the same way as in the formulation pass. The set
            // covers all of them when the material was missing and no rows were recorded.
            var recipeIdsParticipateForCurrentDimension = new MultiblendForecastHelper(Entity, dimensionData.ForecastList).GetMainRecipeIdsThatParticipate(guiDimensionId, false, false);
            // Except yields a distinct, lazily evaluated difference. For example, participating
            // {10, 11, 12} minus referenced {11} gives {10, 12}.
            var recipesIdsWithoutMaterialInFormula = recipeIdsParticipateForCurrentDimension.Except(materialReferenceIds);
            if (recipesIdsWithoutMaterialInFormula.Any())
            {
                var unitConverterCompositionService = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices); // Not needed here (minimum weight not containing percent)
                var minimumUseVale = unitConverterCompositionService.ConvertValueFromUnitSystemToBase(0.01);

                var materialTreeByMainFormulaTypedId = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId;
                var visualProductConsumptionByRecipeIdByProductNodeId = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId;

                foreach (var recipeId in recipesIdsWithoutMaterialInFormula)
                {
                    // Recipes without a linked active product are skipped, as are those whose
                    // product tree lacks the material on its main level.
                    if (recipeMultiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(recipeId, guiDimensionId, out var linkedActiveProductFormulaData) && linkedActiveProductFormulaData != null)
                    {
                        var productTree = materialTreeByMainFormulaTypedId.GetValueForKey(linkedActiveProductFormulaData.Model.TypedId);
                        if (productTree?.ContainsMaterialOnMainLevel(materialTypedIdOfCurrentRow) == true)
                        {
                            var mainNodeId = productTree.GetMainLevelNodeIdForTypedId(materialTypedIdOfCurrentRow);
                            var productCompositionValue = linkedActiveProductFormulaData.Composition.Find(materialTypedIdOfCurrentRow);
                            // The consumption is indexed by node id first and recipe id second,
                            // and is null if either level is missing.
                            var visualProductConsumption = visualProductConsumptionByRecipeIdByProductNodeId.GetValueForKey(mainNodeId)?.GetValueForKey(recipeId);
                            var forecastValue = dimensionData.ForecastList?.ForecastValues.Find(linkedActiveProductFormulaData.GetTypedId().DomainType.Name, linkedActiveProductFormulaData.Model.Id);

                            var isPercentage = linkedActiveProductFormulaData.IsPercentual;

                            // Unlike the formulation rows, this row is keyed by the recipe's typed
                            // id. It is marked product-only, so it carries only product
                            // composition and consumption.
                            var row = new RecipeMultiblendMaterialConsumptionDetailPerRecipeRow(NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId), mainNodeId, forecastValue?.VisualValue, isPercentage, minimumUseVale)
                                .SetFormula(linkedActiveProductFormulaData)
                                .SetProductOnly()
                                .SetLinkedProductCompositionValue(productCompositionValue, visualProductConsumption);

                            rows.Add(row);
                        }
                    }
                }
            }
        }

        return FunctionResponse.Ok(rows);
    }

    /// <summary>
    /// Fills both outputs by plain lookups. The product composition is found by material typed id
    /// and concentrate flag in the recipe's linked product, and the consumption by node id, then
    /// recipe id. Each output is null when any lookup step finds nothing.
    /// </summary>
    private static void AssignLinkedProductValues(NorrorelTypedId materialTypedId, int nodeId, bool isConcentrate, int mainRecipeId, Dictionary<int, FormulaData> linkedProductsByRecipeId, Dictionary<int, Dictionary<int, double?>> visualProductConsumptionByRecipeIdByNodeId, out CompositionValue? productCompositionValue, out double? visualProductConsumption)
    {
        productCompositionValue = linkedProductsByRecipeId.GetValueForKey(mainRecipeId)?.Composition.Find(materialTypedId, isConcentrate);
        visualProductConsumption = visualProductConsumptionByRecipeIdByNodeId.GetValueForKey(nodeId)?.GetValueForKey(mainRecipeId);
    }

    /// <summary>
    /// Walks the nested previous-solution data from site, to formula typed id, to node id,
    /// returning null at the first level that has no entry. The top-level dictionary is null when
    /// the entity does not compare with a previous solution.
    /// </summary>
    private PreviousSolutionFormulaComposition? GetPreviousSolutionVisualValues(FormulaData mainFormula, Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendPreviousSolutionFormulaCompositionValues>>? compositionValuesByFormulaTypedIdBySiteId, int nodeId)
    {
        if (compositionValuesByFormulaTypedIdBySiteId == null)
        {
            return null;
        }

        var compositionValuesByFormulaTypedIdById = compositionValuesByFormulaTypedIdBySiteId.GetValueForKey(mainFormula.SiteId);
        if (compositionValuesByFormulaTypedIdById == null)
        {
            return null;
        }

        var valuesByNodeId = compositionValuesByFormulaTypedIdById.GetValueForKey(mainFormula.GetTypedId());
        if (valuesByNodeId == null)
        {
            return null;
        }

        return valuesByNodeId.CompositionValuesByNodeId.GetValueForKey(nodeId);
    }
}
