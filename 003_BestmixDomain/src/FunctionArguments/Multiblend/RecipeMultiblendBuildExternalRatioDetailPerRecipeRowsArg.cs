/*
 * Identifies, by int id, the constraint whose per-recipe external ratio detail rows are built.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg(int constraintId)
        {
            ConstraintId = constraintId;
        }

        public int ConstraintId { get; }
    }
}
