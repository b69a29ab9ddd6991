/*
 * Builds the analysis rows for one main formula of a recipe multiblend in the current dimension,
 * with one row for each nutrient and each allowed nutrient constraint type. Execute reads the
 * shared state from the pass-through object and the main recipe id from the JSON argument, syncs
 * the data, and trims the constraint types to what the formula supports. It then collects optional
 * comparison data (previous solution values, recalculated and historical linked-product analysis)
 * and the recipe's forecast, and passes them all to BuildAnalysis. BuildAnalysis left-joins each
 * source onto the nutrients, fills gaps with default values and turns each combination into a row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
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
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBuildFormulaDetailAnalysisRows")]
    public class RecipeMultiblendBuildFormulaDetailAnalysisRows : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        /// <summary>
        /// Each precondition is checked through Ensure: a client context, a non-null pass-through
        /// object, a JSON argument that deserializes, and a main formula whose initialization is
        /// finished.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildFormulaDetailAnalysisRows requires RecipeMultiblendSharedState");

            // An explicit cast, so a pass-through object of another type throws
            // InvalidCastException here.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var buildArg = args.Json.FromJson<RecipeMultiblendBuildFormulaDetailAnalysisRowsArg>();
            Ensure.That(buildArg != null, "SharedFunction RecipeMultiblendBuildFormulaDetailAnalysisRows requires RecipeMultiblendBuildFormulaDetailAnalysisRowsArg");
            var mainRecipeId = buildArg.MainRecipeId;

            // The sync runs once, up front, because the lookups below use the WithoutSyncData
            // variants and depend on data already being current.
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var mainFormula = sharedState.Dimensions.GetMainFormulaByRecipeIdWithoutSyncData(Entity, currentDimensionId, mainRecipeId);

            // The check passes only when IsDirty reports the Finished phase as not dirty for this
            // formula.
            Ensure.That(!mainFormula.InitializationPhase.IsDirty(FormulaInitializationPhase.Finished), "SharedFunction RecipeMultiblendBuildFormulaDetailAnalysisRows requires initialized formula to build rows");

            var unitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
            var systemNutrientDryMatterId = BusinessServices.ApplicationSettings.SystemNutrientDryMatterId;
            // Percentual formulas get only the non-absolute constraint types and other formulas
            // get all non-concentrate types, both depending on the liquid recipe. The result is a
            // list that is trimmed below, so the removals decide which rows exist.
            var nutrientConstraintTypes = mainFormula.IsPercentual ? FormulaNutrientConstraintHelper.GetNonAbsolute(mainFormula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetAllNonConcentrate(mainFormula.LiquidRecipe);
            if (mainFormula.HasInvalidReferenceNutrientAndValue)
            {
                // With an invalid reference nutrient or value, no on-reference rows are produced.
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }

            if (!mainFormula.Density.HasValue)
            {
                // Per-volume values need a density, so a formula without one gets no OnVolume
                // rows.
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            var costPerUnitHelper = new CostPerUnitHelper(BusinessServices.WorkingDataSet);
            // The converter is tied to the working data set's unit system and is used only for the
            // swing minimum and maximum in BuildAnalysis.
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices, unitSystemId);

            // The lookup goes dimension, then site, then formula typed id. A missing key at any
            // level yields null through the ?. chain, and BuildAnalysis treats a null list as
            // empty.
            var previousSolutionValues = Entity.CompareWithPreviousSolution
                ? sharedState.PreviousSolutionData.PreviousSolutionFormulaAnalysis.AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId)?.GetValueForKey(mainFormula.SiteId)
                      ?.GetValueForKey(mainFormula.GetTypedId())
                : null;

            // Both stay null unless the permission and entity check passes and the project is
            // either not in the Loaded status or uses loaded results.
            List<CompareFormulaAnalysis> linkedProductRecalculatedAnalysis = null;
            List<CompareFormulaAnalysis> linkedProductHistoricalAnalysis = null;
            if (RecipeMultiblendDataHelper.CheckCompareAnalysisWithProduction(BusinessServices.Context.Permissions, Entity)
                && ((sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded) || sharedState.UsesLoadedResults))
            {
                var formulaDataHelper = new FormulaDataHelper(BusinessServices, null);
                // Only the main formula is requested, and its entry is then picked from the result
                // by its model typed id.
                var mainProductAnalysisResults = await formulaDataHelper.GetCalculatedAnalysisForCompareWithProduction(Entity, new List<FormulaData> { mainFormula }, currentDimensionId, buildArg.NutrientSelectionTableId, sharedState);
                linkedProductRecalculatedAnalysis = mainProductAnalysisResults.GetValueForKey(mainFormula.Model.TypedId);

                if (sharedState.SideLoadHistoricalAnalysisForMainProducts)
                {
                    // Historical analysis is fetched only when the shared state asks for
                    // side-loaded history of main products.
                    linkedProductHistoricalAnalysis = await formulaDataHelper.GetHistoricalAnalysisForCompareWithProduction(mainFormula, currentDimensionId, buildArg.NutrientSelectionTableId, sharedState);
                }
            }

            // The forecast is found by the recipe domain type name and the recipe id. It is null
            // when the dimension has no forecast list, and the cost calculation then receives a
            // null visual value.
            var forecast = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainRecipeId);
            // The && short-circuits, so when no linked active product is found,
            // linkedProductFormula is never read and manual analysis counts as not allowed.
            var isLinkedProductFound = sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainRecipeId, currentDimensionId, out FormulaData linkedProductFormula);
            var productAllowManualAnalysis = isLinkedProductFound && linkedProductFormula.AllowManualAnalysis;
            var recipeMultiblendAnalysisRows = BuildAnalysis(mainFormula, unitSystemId, systemNutrientDryMatterId, nutrientConstraintTypes, sharedState.ListNutrientsById, unitConverterNutrient, previousSolutionValues, linkedProductRecalculatedAnalysis, linkedProductHistoricalAnalysis, productAllowManualAnalysis, forecast, costPerUnitHelper);

            return FunctionResponse.Ok(recipeMultiblendAnalysisRows);
        }

        /// <summary>
        /// The query crosses every nutrient with every constraint type, so 3 nutrients and 2 types
        /// give 6 rows when each keyed source has at most one match. A source with two entries for
        /// the same key produces extra rows for that combination, as a LINQ join does.
        /// </summary>
        private static RecipeMultiblendFormulaDetailAnalysisRowCollection BuildAnalysis(FormulaData mainFormula, int? unitSystemId, int? systemNutrientDryMatterId, List<BestmixFormulaNutrientValueType> nutrientConstraintTypes, Dictionary<int, ListNutrient> listNutrientsById, UnitConverterNutrient unitConverterNutrient, List<PreviousSolutionFormulaAnalysis> previousSolutionValues, List<CompareFormulaAnalysis> compareRecalculatedAnalysisValues, List<CompareFormulaAnalysis> compareHistoricalAnalysisValues, bool productAllowManualAnalysis, ForecastValue forecast, CostPerUnitHelper costPerUnitHelper)
        {
            // Nutrients are ordered by id, so rows follow ascending nutrient id and then the order
            // of the constraint type list. Analysis, calculated analysis and swing constraints are
            // joined on nutrient id alone, so their values repeat across constraint types. The
            // remaining sources match on both nutrient id and constraint type name.
            var selectAnalysis = from nutrient in listNutrientsById.Values.OrderBy(nutrient => nutrient.Id).AsEnumerable()
                                 join analysisValue in mainFormula.Analysis on nutrient.Id equals analysisValue.NutrientId into leftJoined1
                                 from analysisValue in leftJoined1.DefaultIfEmpty()
                                 join calculatedAnalysisValue in mainFormula.CalculatedAnalysis on nutrient.Id equals calculatedAnalysisValue.NutrientId into leftJoined2
                                 from calculatedAnalysisValue in leftJoined2.DefaultIfEmpty()
                                 from nutrientConstraintType in nutrientConstraintTypes
                                 join nutrientConstraint in mainFormula.NutrientConstraints on new { nutrient.Id, nutrientConstraintType.Name } equals new { Id = nutrientConstraint.NutrientId, Name = nutrientConstraint.ConstraintTypeName } into leftJoined3
                                 from nutrientConstraint in leftJoined3.DefaultIfEmpty()
                                 join nutrientSwingConstraint in (mainFormula.SwingConstraints?.NutrientConstraints ?? new List<SwingNutrientConstraint>()) on (int?)nutrient.Id equals nutrientSwingConstraint?.NutrientId into leftJoined4
                                 from nutrientSwingConstraint in leftJoined4.DefaultIfEmpty()
                                 join previousSolutionValue in previousSolutionValues ?? new List<PreviousSolutionFormulaAnalysis>() on new { nutrient.Id, nutrientConstraintType.Name } equals new { Id = previousSolutionValue.NutrientId, Name = previousSolutionValue.NutrientConstraintTypeName } into leftJoined5
                                 from previousSolutionValue in leftJoined5.DefaultIfEmpty()
                                 join productRecalculatedAnalysisValue in compareRecalculatedAnalysisValues ?? new List<CompareFormulaAnalysis>() on new { nutrient.Id, nutrientConstraintType.Name } equals new { Id = productRecalculatedAnalysisValue.NutrientId, Name = productRecalculatedAnalysisValue.NutrientConstraintTypeName } into leftJoined6
                                 from productRecalculatedAnalysisValue in leftJoined6.DefaultIfEmpty()
                                 join productHistoricalAnalysisValue in compareHistoricalAnalysisValues ?? new List<CompareFormulaAnalysis>() on new { nutrient.Id, nutrientConstraintType.Name } equals new { Id = productHistoricalAnalysisValue.NutrientId, Name = productHistoricalAnalysisValue.NutrientConstraintTypeName } into leftJoined7
                                 from productHistoricalAnalysisValue in leftJoined7.DefaultIfEmpty()
                                 select new
                                 {
                                     // A missing analysis or calculated value becomes an empty
                                     // absolute value in the working unit system. A missing
                                     // constraint becomes an in-use constraint of the current type
                                     // that is SubOptimal for every nutrient except the system dry
                                     // matter nutrient. If that id is null, no nutrient matches
                                     // it, so every default constraint is SubOptimal.
                                     nutrient,
                                     analysisValue = analysisValue ?? new AnalysisValue
                                     {
                                         NutrientId = nutrient.Id,
                                         UnitSystemId = unitSystemId,
                                         Calculated = AnalysisValue.eCalculated.Absolute,
                                         DisplayValueAbsolute = new AnalysisDisplayValue(),
                                         DisplayValueOnDryMatter = new AnalysisDisplayValue(),
                                         DisplayValueOnProduct = new AnalysisDisplayValue(),
                                         DisplayValueOnReferenceNutrient = new AnalysisDisplayValue(),
                                     },
                                     calculatedAnalysisValue = calculatedAnalysisValue ?? new AnalysisValue
                                     {
                                         NutrientId = nutrient.Id,
                                         UnitSystemId = unitSystemId,
                                         Calculated = AnalysisValue.eCalculated.Absolute,
                                         DisplayValueAbsolute = new AnalysisDisplayValue(),
                                         DisplayValueOnDryMatter = new AnalysisDisplayValue(),
                                         DisplayValueOnProduct = new AnalysisDisplayValue(),
                                         DisplayValueOnReferenceNutrient = new AnalysisDisplayValue(),
                                     },
                                     nutrientConstraint = nutrientConstraint ?? new NutrientConstraint
                                     {
                                         NutrientId = nutrient.Id,
                                         ConstraintTypeName = nutrientConstraintType.Name,
                                         Use = true,
                                         SubOptimal = !(nutrient.Id == systemNutrientDryMatterId),
                                     },
                                     nutrientSwingConstraint,
                                     previousSolutionValue,
                                     productRecalculatedAnalysisValue,
                                     productHistoricalAnalysisValue,
                                 };

            var rows = new RecipeMultiblendFormulaDetailAnalysisRowCollection();
            foreach (var analysis in selectAnalysis)
            {
                // The type is read from the constraint, whether it was found or created as a
                // default.
                var constraintType = analysis.nutrientConstraint.ConstraintType;
                // The cost is written onto the constraint before SetNutrientConstraint so the row
                // picks it up. When the constraint came from the formula, this changes the
                // formula's own object.
                analysis.nutrientConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(analysis.nutrientConstraint.VisualCostUnit, forecast?.VisualValue);
                // Each setter returns the row, so the chain fills analysis, constraint,
                // previous-solution and linked-product values in turn. Manual analysis follows the
                // formula for the own values and the linked product for the compared values.
                var recipeMultiblendAnalysisRow = new RecipeMultiblendFormulaDetailAnalysisRow(analysis.nutrient, constraintType, mainFormula.IsFixed)
                    .SetAnalysisValue(analysis.analysisValue, analysis.calculatedAnalysisValue, mainFormula.AllowManualAnalysis)
                    .SetNutrientConstraint(analysis.nutrientConstraint)
                    .SetPreviousSolutionValue(analysis.previousSolutionValue)
                    .SetLinkedProductValue(analysis.productRecalculatedAnalysisValue, analysis.productHistoricalAnalysisValue, productAllowManualAnalysis);

                // Swing constraints are joined for every constraint type but applied only to
                // on-product rows. Rows of other types keep their default swing values.
                if (analysis.nutrientSwingConstraint != null && constraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    recipeMultiblendAnalysisRow.SwingActive = analysis.nutrientSwingConstraint.Active;
                    // The minimum and maximum are converted from base units to the unit system's
                    // weight base for this nutrient, with false passed as the last argument.
                    recipeMultiblendAnalysisRow.VisualSwingMinimum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(analysis.nutrientSwingConstraint.Minimum, analysis.nutrient.Id, false);
                    recipeMultiblendAnalysisRow.VisualSwingMaximum = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(analysis.nutrientSwingConstraint.Maximum, analysis.nutrient.Id, false);
                }

                // Rows are added in the same order the query produces them.
                rows.Add(recipeMultiblendAnalysisRow);
            }

            return rows;
        }
    }
}
