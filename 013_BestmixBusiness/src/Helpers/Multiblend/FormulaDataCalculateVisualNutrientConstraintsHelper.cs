/*
 * Converts the stored bounds and target of each nutrient constraint in a formula into display
 * values. The public method builds an analysis calculator for the formula in its per-base analysis
 * unit. The static overload then scales all seven values of each constraint by one conversion
 * factor, taken per nutrient and constraint type.
 */
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.Multiblend
{
    public class FormulaDataCalculateVisualNutrientConstraintsHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;

        public FormulaDataCalculateVisualNutrientConstraintsHelper(IBestmixSharedBusinessServices businessServices)
            => _businessServices = businessServices;

        public async Task CalculateVisualNutrientConstraints(FormulaData formula)
        {
            // The calculator is built from the formula, the shared services and
            // formula.PerBaseForAnalysisUnit, so every conversion follows that unit.
            var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);
            CalculateVisualNutrientConstraints(formula.NutrientConstraints, calculator);
        }

        private static void CalculateVisualNutrientConstraints(NutrientConstraintCollection nutrientConstraints, AnalysisCalculator calculator)
        {
            foreach (var nutrientMaterialConstraint in nutrientConstraints)
            {
                // Converting 1.0 yields a per-unit factor that is then multiplied into each stored
                // value. For example, a factor of 10 turns Minimum 0.5 into VisualMinimum 5. This
                // treats the conversion as purely proportional.
                var displayNutrientConversion = calculator.ConvertValueToDisplayValue(1.0,
                    nutrientMaterialConstraint.NutrientId, nutrientMaterialConstraint.ConstraintType.Name);
                nutrientMaterialConstraint.VisualMinimum =
                    nutrientMaterialConstraint.Minimum * displayNutrientConversion;
                nutrientMaterialConstraint.VisualMaximum =
                    nutrientMaterialConstraint.Maximum * displayNutrientConversion;
                nutrientMaterialConstraint.VisualTarget = nutrientMaterialConstraint.Target * displayNutrientConversion;
                nutrientMaterialConstraint.VisualLowerLimit =
                    nutrientMaterialConstraint.LowerLimit * displayNutrientConversion;
                nutrientMaterialConstraint.VisualUpperLimit =
                    nutrientMaterialConstraint.UpperLimit * displayNutrientConversion;
                nutrientMaterialConstraint.VisualRootMinimum =
                    nutrientMaterialConstraint.RootMinimum * displayNutrientConversion;
                nutrientMaterialConstraint.VisualRootMaximum =
                    nutrientMaterialConstraint.RootMaximum * displayNutrientConversion;
            }
        }
    }
}
