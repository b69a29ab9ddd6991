/*
 * Stores a percentage inclusion rate on a formula: both visual fields keep the entered value, and
 * InclusionRate gets a hundredth of it, so 25 becomes 0.25.
 */
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaInclusionRateHelper
{
    public void SetInlusionRate(Formula formula, double? visualInclusionRate)
    {
        formula.VisualInclusionRateOnTop.VisualValue = formula.VisualInclusionRate = visualInclusionRate;
        formula.InclusionRate = visualInclusionRate / 100;
    }
}
