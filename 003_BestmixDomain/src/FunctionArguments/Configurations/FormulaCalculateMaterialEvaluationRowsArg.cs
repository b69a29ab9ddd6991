/*
 * Wraps a formula together with two flags that control calculating material evaluation rows:
 * whether to run an optimization and whether to recalculate storage loss visual values.
 */
using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    /// <summary>
    /// The TFormula parameter is constrained to Formula, so the Formula property keeps the caller's
    /// concrete formula type and needs no cast.
    /// </summary>
    public class FormulaCalculateMaterialEvaluationRowsArg<TFormula> : CustomFunctionArgument where TFormula : Formula
    {
        public FormulaCalculateMaterialEvaluationRowsArg(TFormula formula, bool shouldOptimizationBePerformed, bool shouldRecalculateStorageLossVisualValues)
        {
            Formula = formula;
            ShouldOptimizationBePerformed = shouldOptimizationBePerformed;
            ShouldRecalculateStorageLossVisualValues = shouldRecalculateStorageLossVisualValues;
        }

        public TFormula Formula { get; }

        public bool ShouldOptimizationBePerformed { get; }

        public bool ShouldRecalculateStorageLossVisualValues { get; }
    }
}
