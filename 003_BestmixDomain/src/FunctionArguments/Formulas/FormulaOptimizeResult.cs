/*
 * Holds the outcome of an optimization: an error token, the formulas that ended sub-optimal, and
 * the infeasible constraint rows.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaOptimizeResult : CustomFunctionArgument
    {
        public FormulaOptimizeResult(TokenWithParameters errorToken, List<NorrorelTypedId> subOptimalFormulas, List<FormulaInfeasibleConstraintRow> formulaInfeasibleConstraintRows)
        {
            ErrorToken = errorToken;
            SubOptimalFormulas = subOptimalFormulas;
            FormulaInfeasibleConstraintRows = formulaInfeasibleConstraintRows;
            // Always starts false. This is the only member with a setter, so it is the one value
            // that can change after construction.
            RunEvaluationEquation = false;
        }

        public TokenWithParameters ErrorToken { get; }
        
        public List<NorrorelTypedId> SubOptimalFormulas { get; }
        
        public List<FormulaInfeasibleConstraintRow> FormulaInfeasibleConstraintRows { get; }
        
        public bool RunEvaluationEquation { get; set; }
    }
}
