/*
 * Identifies, by int id, the constraint whose per-recipe external sum detail rows are built.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg(int constraintId)
        {
            ConstraintId = constraintId;
        }

        public int ConstraintId { get; }
    }
}
