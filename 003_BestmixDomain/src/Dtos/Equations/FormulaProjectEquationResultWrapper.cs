/*
 * Wrapper for a formula project equation run that adds only a list of parametrics equation
 * results.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Parametrics;

namespace Bestmix.Domain.Dtos.Equations
{
    public class FormulaProjectEquationResultWrapper : EquationResultWrapper
    {
        public List<ParametricsEquationResult> ParametricsEquationResults { get; set; }
    }
}
