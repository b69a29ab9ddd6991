/*
 * Carries recipe and ration id lists for a dimension refresh; both stay null until assigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaRefreshDimensionAfterCopyArg: CustomFunctionArgument
    {
        public List<int> RecipeIds { get; set; }
        
        public List<int> RationIds { get; set; }
    }
}
