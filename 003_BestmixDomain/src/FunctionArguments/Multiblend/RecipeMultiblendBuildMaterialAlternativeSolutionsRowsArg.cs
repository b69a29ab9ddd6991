/*
 * Carries a dimension id and a solution index for building material alternative-solution rows.
 * Both are fixed at construction and stored without range checks.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialAlternativeSolutionsRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialAlternativeSolutionsRowsArg(
        int selectedDimensionId,
        int solutionIndex)
    {
        SelectedDimensionId = selectedDimensionId;
        SolutionIndex = solutionIndex;
    }

    public int SelectedDimensionId { get; }
    public int SolutionIndex { get; }
}
