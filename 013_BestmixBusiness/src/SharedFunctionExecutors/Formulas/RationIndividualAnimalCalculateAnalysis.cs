/*
 * Calculates nutrient analysis values per animal for one or more rations and returns them as
 * result rows. The input comes only from the pass-through object: ration groups, each holding
 * animal rows with a total weight, balance materials and requested nutrients. The unit converters
 * are built once. For each ration, a feeding-sheet model is initialized with every nutrient its
 * animals request. Each animal's weight and material amounts are converted to base units, each
 * nutrient is calculated and converted back to the unit system, and the results are collected for
 * the response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Calculates the Analysis result for IndividualAnimalFeeding
    /// Works differently from other executors - has a Ration input object
    /// </summary>
    [ExecutesSharedFunction(nameof(Domain.SharedFunctions.SharedFunction.RationIndividualAnimalCalculateAnalysis), false)]
    public class RationIndividualAnimalCalculateAnalysis : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // A missing or differently typed pass-through object becomes null here because of the
            // `as` cast, and is caught by the Ensure.NotNull check.
            var rationIndividualAnimalFeedingArg = args.PassThroughObject as RationIndividualAnimalCalculateAnalysisPassThroughObject;
            Ensure.NotNull(rationIndividualAnimalFeedingArg, "SharedFunction RationIndividualAnimalCalculateAnalysis requires RationIndividualAnimalCalculateAnalysisPassThroughObject");

            // Both converters are built before the loop and shared across every ration and animal
            // row.
            var unitConverterCompositionWds = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            var unitSystemNutrientCalculatorWds = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);

            var individualAnimalCanculateAnalysisResult = new List<Domain.Dtos.Formulas.IndividualAnimalCalculateAnalysisResultRow>();

            var rationRows = rationIndividualAnimalFeedingArg.RationIndividualAnimalCalculateAnalysisRationRows;
            foreach (var rationRow in rationRows)
            {
                // A fresh model is created per ration, because Initialize binds it to that ration
                // and its nutrient selection.
                var calulator = new FeedingSheetModelStandard(BusinessServices);

                var nutrients = new NutrientSelectionFeedingSheetValueCollection();
                // The selection holds the nutrient ids of all animal rows in this ration flattened
                // together, repeats included. This lets one initialized model serve every animal
                // of the ration.
                nutrients.AddRange(rationRow.RationIndividualAnimalCalculateAnalysisRationRows.SelectMany(x => x.Nutrients, (x, y) => y.NutrientId).Select(x => new NutrientSelectionFeedingSheetValue() { NutrientId = x }));

                await calulator.Initialize(rationRow.Ration, nutrients);

                foreach (var individualAnimalFeedingResultRow in rationRow.RationIndividualAnimalCalculateAnalysisRationRows)
                {
                    // A weight that converts to null becomes 0 in base units.
                    var absoluteIndividual = unitConverterCompositionWds.ConvertValueFromUnitSystemToBase(individualAnimalFeedingResultRow.TotalWeightBasis).GetValueOrDefault();
                    // Each balance material becomes a (material id, base-unit amount) pair, with
                    // null amounts taken as 0.
                    var materials = individualAnimalFeedingResultRow.BalanceMaterials.Select(x => new ValueTuple<NorrorelTypedId, double>(x.MaterialTypedId, unitConverterCompositionWds.ConvertValueFromUnitSystemToBase(x.VisualAmountAbsolute).GetValueOrDefault())).ToList();

                    var nutrientResult = new List<Domain.Dtos.Formulas.IndividualAnimalCalculateAnalysisResultRow.IndividualAnimalCalculateAnalysisResultNutrientRow>();

                    foreach (var nutrient in individualAnimalFeedingResultRow.Nutrients)
                    {
                        var calcValue = calulator.CalculateAnalysisValue(nutrient.NutrientId, nutrient.OnProduct, nutrient.OnDryMatter, nutrient.OnReference, absoluteIndividual, materials, rationRow.Ration);
                        // A value on product, on dry matter or on reference is converted as a
                        // weight-based figure. A value with none of these flags is converted as an
                        // absolute amount.
                        var calcUnitedValue = nutrient.OnProduct || nutrient.OnDryMatter || nutrient.OnReference ? unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemWeightBase(calcValue, nutrient.NutrientId, false) : unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemAbsolute(calcValue, nutrient.NutrientId, false);

                        nutrientResult.Add(new Domain.Dtos.Formulas.IndividualAnimalCalculateAnalysisResultRow.IndividualAnimalCalculateAnalysisResultNutrientRow() { NutrientId = nutrient.NutrientId, Value = calcUnitedValue });
                    }

                    // Animals with no requested nutrients produce no result row.
                    if (nutrientResult.Any())
                    {
                        individualAnimalCanculateAnalysisResult.Add(new Domain.Dtos.Formulas.IndividualAnimalCalculateAnalysisResultRow()
                        {
                            RationId = rationRow.Ration.Id,
                            AnimalCode = individualAnimalFeedingResultRow.AnimalCode,
                            LivestockStageId = individualAnimalFeedingResultRow.LivestockStageId,
                            NutrientRows = nutrientResult
                        });
                    }
                }
            }

            // The flat list covers all rations, and each row carries the ration id to tell them
            // apart.
            return FunctionResponse.Ok(individualAnimalCanculateAnalysisResult);
        }
    }
}
