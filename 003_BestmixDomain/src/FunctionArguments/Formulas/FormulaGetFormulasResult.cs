/*
 * Holds the result of a formula load: the typed formulas plus a FormulaCache, both null until
 * assigned. T must derive from Formula.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetFormulasResult<T> : CustomFunctionArgument where T : Formula
    {
        public List<T> Formulas { get; set; }
        public FormulaCache FormulaCache { get; set; }
    }
}
