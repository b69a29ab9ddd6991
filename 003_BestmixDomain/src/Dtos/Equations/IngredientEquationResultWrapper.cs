/*
 * Wrapper for an ingredient equation run, carrying analysis comparisons on product and on dry
 * matter, parameter result values and the ids of nutrients calculated by an equation. All four
 * lists stay null until a caller sets them.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Equations
{
    public class IngredientEquationResultWrapper : EquationResultWrapper
    {
        public IngredientEquationResultWrapper()
        {
        }

        public IngredientEquationResultWrapper(EquationResult equationResult)
        {
            SetEquationResult(equationResult);
        }

        public List<EquationResultAnalysis> AnalysisOnProduct { get; set; }
        public List<EquationResultAnalysis> AnalysisOnDryMatter { get; set; }
        public List<EquationResultParameter> ParameterValues { get; set; }
        public List<int> CalculatedByEquationNutrientIds { get; set; }
    }
}
