/*
 * Wrapper for a formula equation run that adds feeding sheet results, individual animal feeding
 * results, parametrics results, sub-optimal formulas and infeasible constraint rows. The
 * parameterless constructor leaves the failure state at its defaults, meaning not failed, while
 * the other copies it from an EquationResult. All lists start null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Parametrics;

namespace Bestmix.Domain.Dtos.Equations
{
    public class FormulaEquationResultWrapper : EquationResultWrapper
    {
        public FormulaEquationResultWrapper()
        {
        }

        public FormulaEquationResultWrapper(EquationResult equationResult)
        {
            SetEquationResult(equationResult);
        }

        public List<FeedingSheetResultRow> FormulaFeedingSheetResult { get; set; }
        public List<IndividualAnimalFeedingResultRow> FormulaIndividualAnimalFeedingResult { get; set; }
        public List<ParametricsEquationResult> ParametricsEquationResults { get; set; }
        public List<NorrorelTypedId> SubOptimalFormulas { get; set; }
        public List<FormulaInfeasibleConstraintRow> FormulaInfeasibleConstraintRows { get; set; }
    }
}
