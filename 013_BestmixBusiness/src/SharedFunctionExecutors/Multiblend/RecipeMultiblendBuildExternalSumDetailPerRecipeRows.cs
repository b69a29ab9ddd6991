/*
 * Builds the per-recipe detail rows for one external constraint of a Multiblend, summing how much
 * each numerator material contributes to each formula. It reads everything from the
 * RecipeMultiblendSharedState passed through the argument, syncs that state, and re-initializes
 * the consumption of outdated main formula models before any values are read. It first adds a row
 * for each participating main formula whose constraint has an absolute amount. It then walks the
 * formula's material tree: for every node of a numerator material, each parent material's row is
 * fetched or built by GetOrCreateRow. The node's consumption, weighted by the material's factor,
 * is added to that row. Main formula rows and parent rows share one dictionary keyed by typed id,
 * so a parent reached from several nodes or formulas accumulates into a single row.
 */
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
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildExternalSumDetailPerRecipeRows), false)]
public class RecipeMultiblendBuildExternalSumDetailPerRecipeRows : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    /// <summary>
    /// For one Multiblend entity, this shared function builds rows for a single constraint,
    /// identified by ConstraintId in RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg.
    /// It syncs data, calculates and returns the rows. The data is taken from the passthroughobject RecipeMultiblendSharedState.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildExternalSumDetailPerRecipeRows requires RecipeMultiblendSharedState");

        var recipeMultiblendBuildExternalSumDetailPerRecipeRowsArgsArg = args.Json.FromJson<RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg>();
        Ensure.That(recipeMultiblendBuildExternalSumDetailPerRecipeRowsArgsArg != null, "SharedFunction RecipeMultiblendBuildExternalSumDetailPerRecipeRows requires RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg");
        int constraintId = recipeMultiblendBuildExternalSumDetailPerRecipeRowsArgsArg.ConstraintId;
        var recipeMultiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        // The numerator constraints list the materials, each with a factor, whose consumption is
        // summed; only these materials drive the aggregation loop below.
        ExternalConstraint externalConstraint = recipeMultiblendSharedState.ExternalConstraintsById[constraintId];
        ExtraConstraintValueCollection numeratorExtraConstraintValues = externalConstraint.Constraints.NumeratorConstraints;
        // Holds main formula rows and parent material rows together, so a typed id reached more
        // than once always resolves to the same row and its Consumption keeps accumulating.
        var rowByTypedId  = new Dictionary<NorrorelTypedId, RecipeMultiblendExternalSumDetailPerRecipeRow>();
        // Must run before dimension data, formulas and forecasts are read below, otherwise they
        // would come from unsynced state.
        await recipeMultiblendSharedState.SyncDataForOptimization();
        var costPerUnitHelper = new CostPerUnitHelper(this.BusinessServices.WorkingDataSet);
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(this.BusinessServices);
        // The converted 0.01 is passed to every CalculateConsumptionForNode call as its
        // percent-to-fraction factor in the current unit system.
        var hundredInCurrentSystem = unitConverterComposition.ConvertValueFromUnitSystemToBase(0.01); //Percent to fraction
        var dimensionHelper = new RecipeMultiblendDimensionHelper(this.Entity);
        var formulaDataHelper = new FormulaDataHelper(this.BusinessServices);
        var currentDimensionId = recipeMultiblendSharedState.CurrentDimensionId;
        // The mapped dimension is used only to pick the project formulas; every other lookup uses
        // the current dimension id.
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        var dimensionData = await recipeMultiblendSharedState.Dimensions.GetDimensionData(recipeMultiblendSharedState.CurrentDimensionId);
        var forecastHelper = new MultiblendForecastHelper(this.Entity, dimensionData.ForecastList);

        var dimensionFormulaRelatedData = dimensionData.DimensionFormulaRelatedData;
        var projectFormulaRecipeIds = dimensionHelper
            .GetProjectFormulas(mappedDimensionId)
            .Select(projectFormula => projectFormula.Id);

        // Main formulas are limited first to the recipes of the project formulas, then to recipes
        // the forecast marks as participating.
        var mainFormulas = recipeMultiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(this.Entity, currentDimensionId, projectFormulaRecipeIds);
        var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId);
        mainFormulas.RemoveAll(formula => !recipeIdsThatParticipate.Contains(formula.RecipeId));

        // Formulas whose model-updated phase is dirty get their consumption recomputed before
        // their Model values are read for the rows.
        var mainFormulasWithOutdatedModel = mainFormulas
            .Where(mainFormula => mainFormula.InitializationPhase.IsDirty(FormulaInitializationPhase.ModelUpdated))
            .ToList();

        if (mainFormulasWithOutdatedModel.Any())
        {
            await formulaDataHelper.InitializeRecipeModelsConsumption(
                this.Entity,
                currentDimensionId,
                mainFormulasWithOutdatedModel,
                dimensionData.ForecastList,
                dimensionData.Formulas,
                recipeMultiblendSharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                recipeMultiblendSharedState.ExternalConstraintsById,
                recipeMultiblendSharedState.INutrientsById);
        }

        var workingDataSet = new WorkingDataSet(this.Context);
        // Chooses how GetOrCreateRow derives a parent's consumption: directly from the percentage,
        // or converted through the parent's batch weight.
        var onBatchWeight = workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;

        double? applyCompositionDisplayFactorForSwingConstraintVisualValue = null;
        // The value is null for a formula without swing constraints; ToDictionary throws if two
        // main formulas share a Model.TypedId.
        var swingConstraintsByConstraintIdByMainFormulaTypedId = mainFormulas
            .ToDictionary
            (
                x => x.Model.TypedId,
                x => x.SwingConstraints?.ExternalMaterialConstraints.ToDictionary(c => c.ExternalConstraintId)
            );

        var hasSwingConstraint = swingConstraintsByConstraintIdByMainFormulaTypedId.Values.Any(x => x != null);

        // The entity-wide display factor is computed only when some formula has swing constraints;
        // otherwise it stays null and is passed on as null.
        if (hasSwingConstraint)
        {
            var factorName = workingDataSet.CompositionDisplayTypeNameOverride ?? workingDataSet.CompositionDisplayTypeName;
            applyCompositionDisplayFactorForSwingConstraintVisualValue = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(this.Entity, factorName);
        }

        foreach (var mainFormula in mainFormulas)
        {
            // A formula whose constraint has no absolute visual amount gets no row and contributes
            // nothing to the aggregation.
            Domain.Blobs.ExternalMaterialConstraint externalMaterialConstraint = mainFormula.Model.ExternalMaterialConstraints.Find(constraintId);

            if (externalMaterialConstraint.VisualAmountAbsolute == null)
            {
                continue;
            }

            var mainFormulaTypedId = mainFormula.GetTypedId();
            var isPercentual      = mainFormula.IsPercentual;
            var visualForecastValue  = dimensionData
                .ForecastList?.ForecastValues
                .Find(BestmixDomainType.Recipe.Name, mainFormula.RecipeId);
            var evaporationFactor = mainFormula.EvaporationFactor;
            var materialTree               = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
            var constraintTypeFilterExpressionValue = formulaDataHelper.CreateConstraintTypeFilterToken(true, mainFormula, mainFormula);
            var swingConstraintsByConstraintId = swingConstraintsByConstraintIdByMainFormulaTypedId?.GetValueForKey(mainFormulaTypedId);
            var swingConstraint = swingConstraintsByConstraintId?.GetValueForKey(constraintId);

            // Writes the standard cost per unit onto the constraint object itself, using this
            // recipe's forecast value, before the row copies it.
            externalMaterialConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(externalMaterialConstraint.VisualCostUnit, visualForecastValue?.VisualValue);

            // The swing display factor is the entity-wide one when the batch weight source is
            // Multiblend, and the formula's own factor otherwise.
            var row = new RecipeMultiblendExternalSumDetailPerRecipeRow(mainFormulaTypedId, isPercentual)
                            .SetFormula(mainFormula)
                            .SetExternalMaterialConstraint(
                                    externalMaterialConstraint,
                                    constraintTypeFilterExpressionValue)
                            .SetMaterialSwingConstraint(
                                    swingConstraint,
                                    this.Entity.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name
                                            ? applyCompositionDisplayFactorForSwingConstraintVisualValue
                                            : FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula));

            // With no forecast list, ForecastList?.Id is null, which is not -3, so the block runs
            // and the ?. chain just yields null.
            if (dimensionData.ForecastList?.Id != -3)
            {
                row.VisualForecastValue = dimensionData
                        .ForecastList
                        ?.ForecastValues
                        .Find(row.FormulaTypeName, row.FormulaTypedId.Id)
                        ?.VisualValue;
            }

            // A parent row built earlier for another formula may share this typed id; its
            // Consumption is carried over before the row is replaced, e.g. existing 5 and new null
            // gives 5.
            if (rowByTypedId .TryGetValue(mainFormulaTypedId, out var existingParentRow) && existingParentRow.Consumption != null)
            {
                row.Consumption = (row.Consumption ?? 0) + existingParentRow.Consumption;
            }

            // Replaces any earlier row for this typed id, so later aggregation into this id adds
            // to the main formula row.
            rowByTypedId [mainFormulaTypedId] = row;

            if (!recipeIdsThatParticipate.Contains(mainFormula.RecipeId))
            {
                continue;
            }

            // Per-node visual amounts of this main formula, looked up by node id inside the loop.
            var visualAmountsMainByIdByMainFormulaTypedId = dimensionData
                    .DimensionFormulaRelatedData
                    .VisualAmountsMainByMainFormulaTypedId
                    .GetValueForKey(mainFormulaTypedId);

            foreach (ExtraConstraintValue extraConstraintValue in numeratorExtraConstraintValues)
            {
                var materialTypedId = extraConstraintValue.MaterialTypedId;

                // A numerator material absent from this formula's tree adds nothing; a material
                // may appear at several nodes.
                if (!materialTree.TryGetNodeIdsForTypedId(materialTypedId, out var nodeIds))
                {
                    continue;
                }

                var nodeFactor = extraConstraintValue.Factor;

                foreach (var nodeId in nodeIds)
                {
                    // The node's consumption is added to the row of every material this call
                    // returns for the node, so one node can feed several rows.
                    var parentMaterialTypedIds  = materialTree.GetMaterialTypedIdsForParents(nodeId);

                    foreach (var parentMaterialTypedId in parentMaterialTypedIds)
                    {
                        var aggregationRow = GetOrCreateRow(rowByTypedId, mainFormula, parentMaterialTypedId, constraintId,
                                onBatchWeight, isPercentual, applyCompositionDisplayFactorForSwingConstraintVisualValue, swingConstraintsByConstraintIdByMainFormulaTypedId,
                                visualForecastValue, costPerUnitHelper, unitConverterComposition, formulaDataHelper, dimensionData);

                        var visualAmountsMainDataById = visualAmountsMainByIdByMainFormulaTypedId.GetValueForKey(nodeId);
                        // The evaporation factor of the node's parent is used together with the
                        // main formula's own evaporation factor.
                        var nodeEvaporationFactorParent = visualAmountsMainDataById.EvaporationFactorParent;
                        
                        double? visualConsumptionForNode = RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(
                                visualForecastValue,
                                visualAmountsMainDataById,
                                isPercentual,
                                evaporationFactor,
                                nodeEvaporationFactorParent,
                                hundredInCurrentSystem);

                        // A null node consumption leaves the row untouched instead of turning a
                        // null Consumption into 0.
                        if (visualConsumptionForNode != null)
                        {
                            // Example: factor 0.5 and node consumption 40 on an empty row gives
                            // 20; a second node giving 10 raises it to 25.
                            aggregationRow.Consumption = (aggregationRow.Consumption ?? 0) + nodeFactor * visualConsumptionForNode;
                        }
                    }
                }
            }
        }

        // Rows are returned in dictionary order, mixing main formula rows and parent rows.
        var rows = rowByTypedId .Select(x => x.Value);

        return FunctionResponse.Ok(new RecipeMultiblendExternalSumDetailPerRecipeRowCollection(rows));
    }

    /// <summary>
    /// Returns the row already stored under parentTypedId, or builds one from the parent formula in
    /// the dimension data and stores it. Its Consumption starts null and only grows through the
    /// caller's sums. The row's own constraint value comes from the parent's visual percentage,
    /// scaled by the parent's evaporation factor.
    /// </summary>
    private static RecipeMultiblendExternalSumDetailPerRecipeRow GetOrCreateRow(
            Dictionary<NorrorelTypedId, RecipeMultiblendExternalSumDetailPerRecipeRow> rowByTypedId,
           FormulaData mainFormula,
            NorrorelTypedId parentTypedId,
            int constraintId,
            bool onBatchWeight,
            bool isPercentual,
            double? factorVisualSwingConstraint,
            Dictionary<NorrorelTypedId, Dictionary<int, SwingExternalMaterialConstraint>> swingConstraintsByConstraintIdByMainFormulaTypedId,
            ForecastValue forecast,
            CostPerUnitHelper costPerUnitHelper,
            UnitConverterComposition unitConverterComposition,
            FormulaDataHelper dataHelper,
            RecipeMultiblendDimensionData dimensionData)
    {
            if (rowByTypedId .TryGetValue(parentTypedId, out RecipeMultiblendExternalSumDetailPerRecipeRow row))
            {
                return row;
            }

            // The parent formula and its constraint are taken from the dimension's formulas, not
            // from the main formula list.
            var parentFormulaData = dimensionData.Formulas.GetValueForKey(parentTypedId);
            ExternalMaterialConstraint parentExternalMaterialConstraint = parentFormulaData.Model.ExternalMaterialConstraints.Find(constraintId);
            // False marks the filter token as built for a parent of mainFormula rather than for
            // the main formula itself.
            var constraintTypeFilterExpressionValue = dataHelper.CreateConstraintTypeFilterToken(false, mainFormula, parentFormulaData);
            var tmpdic = swingConstraintsByConstraintIdByMainFormulaTypedId?.GetValueForKey(parentTypedId);
            SwingExternalMaterialConstraint swingConstraint = tmpdic?.GetValueForKey(constraintId);

            double? visualExternalConsumptionInBase;

            if (!onBatchWeight)
            {
                // Not on batch weight, the visual percentage is already used as the base value.
                visualExternalConsumptionInBase = parentExternalMaterialConstraint.VisualAmountPercentage;
            }
            else
            {
                // On batch weight the amount is divided by the parent's batch weight, converted to
                // base, then scaled by 100; e.g. 20 over 1000 gives 0.02 before conversion.
                visualExternalConsumptionInBase = unitConverterComposition
                    .ConvertValueFromUnitSystemToBase(parentExternalMaterialConstraint.VisualAmountPercentage / parentFormulaData.BatchWeight) * 100;
            }

            // The evaporation factor is applied in base units before converting back, so the row
            // gets a value in the user's unit system.
            var realValueInUnitSystem = unitConverterComposition
                .ConvertValueFromBaseToUnitSystem(visualExternalConsumptionInBase * parentFormulaData.EvaporationFactor);

            // Uses the main formula's forecast, passed in by the caller, not a forecast of the
            // parent.
            parentExternalMaterialConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(parentExternalMaterialConstraint.VisualCostUnit, forecast?.VisualValue);

            row = new RecipeMultiblendExternalSumDetailPerRecipeRow(parentTypedId, isPercentual)
                            .SetFormula(parentFormulaData)
                            .SetExternalMaterialConstraint(
                                    realValueInUnitSystem,
                                    parentExternalMaterialConstraint,
                                    constraintTypeFilterExpressionValue)
                            .SetMaterialSwingConstraint(
                                    swingConstraint,
                                    factorVisualSwingConstraint);

            // Because of AggregationId -3 (NotAggregateMaterially) handle ForecastValues of parent
            if (dimensionData.ForecastList?.Id != -3)
            {
                // Looked up by the row's own type name and id, so the parent gets its own forecast
                // value rather than the recipe's.
                row.VisualForecastValue = dimensionData.ForecastList?.ForecastValues.Find(row.FormulaTypeName, row.FormulaTypedId.Id)?.VisualValue;
            }

            // Add cannot collide here, because the lookup above returned early for an existing
            // key.
            rowByTypedId .Add(parentTypedId, row);

            return row;
    }
}
