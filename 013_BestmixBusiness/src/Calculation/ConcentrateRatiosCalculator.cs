/*
 * Computes the ratio values of a formula's concentrate-ratio constraints and copies the current
 * values into reference or previous-solution slots. CalculateConcentrateRatios derives each ratio
 * from the formula's analysis and stores it and the reference value in display units. The two Set
 * methods take each constraint's current display value and store it both as a display value and as
 * a value converted back through an analysis calculator. ResetConcentrateRatioReferenceValues
 * clears the reference pair, and every method does nothing when the formula has no constraints.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Calculation;

public class ConcentrateRatiosCalculator
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public ConcentrateRatiosCalculator(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public void CalculateConcentrateRatios(Formula formula, AnalysisCalculatorData analysisCalculatorData)
    {
        if (formula.ConcentrateRatioConstraints != null && formula.ConcentrateRatioConstraints.Any())
        {
            var analysisCalculator = new AnalysisCalculator(formula, analysisCalculatorData, formula.PerBaseForAnalysisUnit);

            formula.ConcentrateRatioConstraints.ForEach(x =>
            {
                // Ratio is MultiplicationFactor times (numerator basis plus numerator value on
                // product) over (denominator basis plus denominator value on product). If a
                // nutrient is absent from the analysis the lifted sum is null, and that side
                // becomes 0; for example factor 2, bases 0, numerator 4 and denominator 8 give 2 *
                // (4 / 8) = 1.
                var formulaValue = x.MultiplicationFactor * (((x.NumeratorBasisValue + formula.Analysis.GetByNutrientId(x.NumeratorNutrientId)?.ValueOnProduct) ?? 0)
                                                             / ((x.DenominatorBasisValue + formula.Analysis.GetByNutrientId(x.DenominatorNutrientId)?.ValueOnProduct) ?? 0));
                // The computed ratio and the stored reference are both converted with the same
                // calculator, nutrient and constraint type, so the two display values stay
                // comparable.
                x.VisualValue = analysisCalculator.ConvertValueToDisplayValue(formulaValue, x.NutrientId, x.ConstraintType.Name);
                x.ReferenceVisualValue = analysisCalculator.ConvertValueToDisplayValue(x.ReferenceValue, x.NutrientId, x.ConstraintType.Name);
            });
        }
    }

    public async Task SetConcentrateRatioReferenceValues(Formula formula, AnalysisCalculator analysisCalculator = null)
    {
        if (formula.ConcentrateRatioConstraints != null && formula.ConcentrateRatioConstraints.Any())
        {
            // A calculator is built from the shared services only when the caller did not pass
            // one.
            analysisCalculator ??= await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);

            formula.ConcentrateRatioConstraints.ForEach(x =>
            {
                // The display reference is copied first, and the internal reference is converted
                // from that same display value, so the pair stays consistent.
                x.ReferenceVisualValue = x.VisualValue;
                x.ReferenceValue = analysisCalculator.ConvertDisplayValueToValue(x.VisualValue, x.NutrientId, x.ConstraintType.Name);
            });
        }
    }

    public void ResetConcentrateRatioReferenceValues(Formula formula)
    {
        if (formula.ConcentrateRatioConstraints != null && formula.ConcentrateRatioConstraints.Any())
        {
            formula.ConcentrateRatioConstraints.ForEach(x =>
            {
                x.ReferenceVisualValue = null;
                x.ReferenceValue = null;
            });
        }
    }

    public async Task SetConcentrateRatioPreviousSolutionValues(Formula formula, AnalysisCalculator analysisCalculator = null)
    {
        if (formula.ConcentrateRatioConstraints != null && formula.ConcentrateRatioConstraints.Any())
        {
            analysisCalculator ??= await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);

            formula.ConcentrateRatioConstraints.ForEach(x =>
            {
                x.PreviousSolutionVisualValue = x.VisualValue;
                // Same conversion as for the reference value, but stored in the previous-solution
                // slots, leaving the reference values untouched.
                x.PreviousSolutionValue = analysisCalculator.ConvertDisplayValueToValue(x.VisualValue, x.NutrientId, x.ConstraintType.Name);
            });
        }
    }
}
