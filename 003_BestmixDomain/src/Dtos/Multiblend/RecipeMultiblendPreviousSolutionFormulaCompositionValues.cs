/*
 * Wraps one formula's previous-solution composition values, keyed by node id and created empty, in
 * a public field that callers fill and read directly.
 */
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionFormulaCompositionValues
    {
        public Dictionary<int, PreviousSolutionFormulaComposition> CompositionValuesByNodeId;

        public RecipeMultiblendPreviousSolutionFormulaCompositionValues()
        {
            CompositionValuesByNodeId = new Dictionary<int, PreviousSolutionFormulaComposition>();
        }
    }
}
