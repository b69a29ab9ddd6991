/*
 * Builds one nutrient detail row for each participating main formula of the current dimension, for
 * a single nutrient and constraint type named in the JSON argument. It checks the client context
 * and inputs, syncs the shared state, filters formulas by forecast participation and initializes
 * any recipe models not yet processed for Multiblend. It then gathers optional lookups: swing
 * constraints, previous-solution analysis and analysis compared with production. Finally it fills
 * each row from the formula, its analysis values, its constraint and those lookups.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBuildNutrientDetailRows")]
    public class RecipeMultiblendBuildNutrientDetailRows : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire"
            );
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildNutrientDetailRows requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var detailArg = args.Json.FromJson<RecipeMultiblendNutrientDetailArg>();
            Ensure.NotNull(detailArg, "SharedFunction RecipeMultiblendBuildNutrientDetailRows requires RecipeMultiblendNutrientDetailArg");

            var nutrientId = detailArg.NutrientId;
            var constraintTypeName = detailArg.ConstraintTypeName;

            // Constraint-type filtering and lookups below compare against this name, and the unit
            // system is needed for placeholder analysis values and swing conversion.
            RequireCondition(constraintTypeName != null, "ConstraintTypeName cannot be null");
            RequireCondition(WorkingDataSet.UnitSystemId.HasValue, "UnitSystemId cannot be null");
            var unitSystemId = WorkingDataSet.UnitSystemId.Value;

            var formulaProjectNutrientsDetailRowCollection = new RecipeMultiblendNutrientDetailRowCollection();

            // Syncing must come first, because the later calls on Dimensions read data without
            // syncing it themselves.
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var forecastList = currentDimensionData.ForecastList;
            var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimensionId);

            var forecastHelper = new MultiblendForecastHelper(Entity, forecastList);
            var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId, onLoad: false);
            // Formulas whose recipe does not take part in the current dimension's forecast are
            // dropped, so they get no row.
            mainFormulas.RemoveAll(formula => !recipeIdsThatParticipate.Contains(formula.RecipeId));

            // Only formulas still dirty for the Multiblend phase are initialized, so their models
            // are ready before Model, analysis and constraints are read.
            var unprocessedFormulas = mainFormulas.Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.Multiblend)).ToList();
            if(unprocessedFormulas.Any())
            {
                var formulaHelper = new FormulaDataHelper(BusinessServices, null);
                await formulaHelper.InitializeRecipeModels(
                    Entity,
                    unprocessedFormulas,
                    currentDimensionData.Formulas,
                    sharedState.GlobalFormulaRelatedData,
                    currentDimensionData.DimensionFormulaRelatedData,
                    sharedState.ExternalConstraintsById,
                    sharedState.INutrientsById,
                    false
                );
            }

            // Keyed by formula TypedId and then by NutrientId; a duplicate key at either level
            // makes ToDictionary throw. A formula without swing constraints maps to null.
            var swingConstraintsByNutrientIdByMainFormulaId = mainFormulas.ToDictionary(
                x => x.Model.TypedId,
                x => x.SwingConstraints?.NutrientConstraints.ToDictionary(c => c.NutrientId)
            );

            // The converter is built only when at least one formula has swing constraints; it is
            // used only when a swing constraint is found, so it is never null there.
            var unitConverterNutrient = swingConstraintsByNutrientIdByMainFormulaId.Values.Any(x => x != null)
                ? await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices, unitSystemId)
                : null;

            var costPerUnitHelper = new CostPerUnitHelper(BusinessServices.WorkingDataSet);

            Dictionary<int, Dictionary<NorrorelTypedId, List<PreviousSolutionFormulaAnalysis>>> previousSolutionFormulaAnalysisForDimensionBySiteId = null;
            if(Entity.CompareWithPreviousSolution)
            {
                // Previous-solution values are looked up for the current dimension only, and only
                // when the recipe compares with the previous solution; otherwise the variable
                // stays null and rows get no previous value.
                previousSolutionFormulaAnalysisForDimensionBySiteId = sharedState.PreviousSolutionData.PreviousSolutionFormulaAnalysis.AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId);
            }

            Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>> compareAnalysisForFormulasByTypeId = null;
            var checkCompareAnalysisWithProduction = RecipeMultiblendDataHelper.CheckCompareAnalysisWithProduction(BusinessServices.Context.Permissions, Entity);
            // Production comparison is computed when the permission and recipe setting allow it
            // and the project is either not in Loaded status or is using loaded results.
            var isNotLoaded = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;
            if(checkCompareAnalysisWithProduction && isNotLoaded)
            {
                var formulaHelper = new FormulaDataHelper(BusinessServices, null);
                compareAnalysisForFormulasByTypeId = await formulaHelper.GetCalculatedAnalysisForCompareWithProduction(
                    Entity,
                    mainFormulas,
                    currentDimensionId,
                    detailArg.NutrientSelectionTableId,
                    sharedState
                );
            }

            foreach(var mainFormula in mainFormulas)
            {
                // In Absolute mode, formulas without an absolute composition are skipped and
                // produce no row.
                if(constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name && !mainFormula.HasAbsoluteComposition)
                {
                    continue;
                }

                // In OnRef mode, formulas without a valid reference nutrient and value are
                // skipped.
                if(constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name && !mainFormula.HasValidReferenceNutrientAndValue)
                {
                    continue;
                }

                // When the formula has no constraint for this nutrient and type, a default
                // constraint with Use set to true is created so the row can still be shown.
                var nutrientConstraint = mainFormula.NutrientConstraints.GetNutrientConstraint(constraintTypeName, nutrientId);
                nutrientConstraint ??= new NutrientConstraint()
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = constraintTypeName,
                    Use = true
                };

                // Missing stored or calculated analysis values are replaced by uncalculated
                // placeholders in the working unit system.
                var analysisValue = mainFormula.Analysis.GetByNutrientId(nutrientId);
                analysisValue ??= new AnalysisValue()
                {
                    NutrientId = nutrientId,
                    UnitSystemId = unitSystemId,
                    Calculated = AnalysisValue.eCalculated.No
                };

                var calculatedAnalysisValue = mainFormula.CalculatedAnalysis.GetByNutrientId(nutrientId);
                calculatedAnalysisValue ??= new AnalysisValue()
                {
                    NutrientId = nutrientId,
                    UnitSystemId = unitSystemId,
                    Calculated = AnalysisValue.eCalculated.No
                };

                // Resolves dimension, then site, then formula, then the matching nutrient and
                // constraint type; a missing dimension, site or formula yields null.
                var previousSolutionFormulaAnalysisValueForNutrientConstraint = previousSolutionFormulaAnalysisForDimensionBySiteId
                    ?.GetValueForKey(mainFormula.SiteId)
                    ?.GetValueForKey(mainFormula.GetTypedId())
                    ?.FirstOrDefault(x => x.NutrientId == nutrientId && x.NutrientConstraintTypeName == constraintTypeName)
                    .Value;

                // Despite its name, this holds a flag: the linked active product's
                // AllowManualAnalysis, or false when no linked product exists.
                var linkedProductData = sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, currentDimensionId, out var linkedProductDataFormula)
                    ? linkedProductDataFormula.AllowManualAnalysis
                    : false;

                // Null when no production comparison was computed or the formula has no matching
                // entry.
                var compareAnalysisValueForNutrientConstraint = compareAnalysisForFormulasByTypeId
                    ?.GetValueForKey(mainFormula.Model.TypedId)
                    ?.FirstOrDefault(x => x.NutrientId == nutrientId && x.NutrientConstraintTypeName == constraintTypeName);
                // The recipe's forecast value, when present, feeds the visual standard cost per
                // unit stored on the constraint.
                var recipeForecastValue = forecastList?.ForecastValues.Find(
                    BestmixDomainType.Recipe.Name,
                    mainFormula.RecipeId
                );
                nutrientConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(
                    nutrientConstraint.VisualCostUnit,
                    recipeForecastValue?.VisualValue
                );

                var row = new RecipeMultiblendNutrientDetailRow(
                        mainFormula.Model.TypedId,
                        nutrientConstraint.ConstraintType
                    )
                    .SetFormula(mainFormula)
                    .SetAnalysisValue(
                        analysisValue,
                        calculatedAnalysisValue,
                        compareAnalysisValueForNutrientConstraint,
                        previousSolutionFormulaAnalysisValueForNutrientConstraint,
                        mainFormula.AllowManualAnalysis,
                        linkedProductData
                    )
                    .SetNutrientConstraint(nutrientConstraint);

                // A swing constraint is found only when the formula has swing constraints and one
                // of them is for this nutrient.
                var swingConstraint = swingConstraintsByNutrientIdByMainFormulaId
                    .GetValueForKey(mainFormula.Model.TypedId)
                    ?.GetValueForKey(nutrientId);
                // Swing values are shown only on OnProduct rows; limits are converted from base
                // values into the unit system's weight base, not per analysis unit.
                if(swingConstraint != null && nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    row.SwingActive = swingConstraint.Active;
                    row.VisualSwingMinimum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(
                        swingConstraint.Minimum,
                        nutrientId,
                        perBaseForAnalysisUnit: false
                    );
                    row.VisualSwingMaximum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(
                        swingConstraint.Maximum,
                        nutrientId,
                        perBaseForAnalysisUnit: false
                    );
                }

                formulaProjectNutrientsDetailRowCollection.Add(row);
            }

            // Rows follow the order of mainFormulas, minus any formulas skipped above.
            return FunctionResponse.Ok(formulaProjectNutrientsDetailRowCollection);
        }
    }
}
