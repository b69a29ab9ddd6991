/*
 * Pairs a recipe's typed id with an optimization type name, passed as a plain string; both are
 * read-only after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendFormulaOptimizationTypeChangedArg : CustomFunctionArgument
    {
        public RecipeMultiblendFormulaOptimizationTypeChangedArg(NorrorelTypedId recipeTypedId, string optimizationTypeName)
        {
            RecipeTypedId = recipeTypedId;
            OptimizationTypeName = optimizationTypeName;
        }

        public NorrorelTypedId RecipeTypedId { get; }
        public string OptimizationTypeName { get; }
    }
}
