/*
 * Fills the visual minimum and maximum of each nutrient deviation in a recipe for display. The
 * async entry point returns early for non-recipes or for recipes without deviation values.
 * Otherwise it builds an analysis calculator for the formula and passes it to the static overload,
 * which scales the stored deviations in place.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaCalculateVisualNutrientDeviationsHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;

        public FormulaCalculateVisualNutrientDeviationsHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        public async Task CalculateVisualNutrientDeviations(Formula formula)
        {
            if (formula is not Recipe recipe || recipe.NutrientDeviationValues.IsNullOrEmpty())
                return;

            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
                formula,
                _businessServices,
                formula.PerBaseForAnalysisUnit);

            CalculateVisualNutrientDeviations(recipe.NutrientDeviationValues, analysisCalculator);
        }

        public static void CalculateVisualNutrientDeviations(NutrientDeviationCollection nutrientDeviations,
                                                             AnalysisCalculator calculator)
        {
            foreach (var nutrientDeviation in nutrientDeviations)
            {
                // Percentual deviations are shown as percentages with a fixed factor of 100, so
                // 0.05 becomes 5. Other types use the calculator's display value for 1, and a null
                // result becomes 0.
                var factor = nutrientDeviation.DeviationTypeName == BestmixNutrientDeviationType.Percentual.Name ? 100 : calculator.ConvertValueToDisplayValue(
                    1D,
                    nutrientDeviation.NutrientId,
                    nutrientDeviation.ConstraintType.Name)!.GetValueOrDefault();

                nutrientDeviation.VisualDeviationMinimum = nutrientDeviation.DeviationMinimum * factor;
                nutrientDeviation.VisualDeviationMaximum = nutrientDeviation.DeviationMaximum * factor;
            }
        }
    }
}
