/*
 * Equation result wrapper for a formula analysis run on one recipe; its constructor takes the
 * recipe id and copies the failure state, and the sub-optimal formula and infeasible constraint
 * lists stay null until assigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Equations
{
    public class FormulaAnalysisEquationResultWrapper : EquationResultWrapper
    {
        public FormulaAnalysisEquationResultWrapper(int recipeId, EquationResult equationResult)
        {
            RecipeId = recipeId;
            SetEquationResult(equationResult);
        }

        public int RecipeId { get; set; }
        public List<NorrorelTypedId> SubOptimalFormulas { get; set; }
        public List<FormulaInfeasibleConstraintRow> FormulaInfeasibleConstraintRows { get; set; }
    }
}
