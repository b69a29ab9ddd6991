/*
 * Picks an alternative solution by SolutionIndex, with an optional SingleblendObjectiveValue that
 * is null when none is supplied.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSelectAlternativeSolutionArg : CustomFunctionArgument
{
    public RecipeMultiblendSelectAlternativeSolutionArg(double? singleblendObjectiveValue, int solutionIndex)
    {
        SingleblendObjectiveValue = singleblendObjectiveValue;
        SolutionIndex = solutionIndex;
    }

    public double? SingleblendObjectiveValue { get; }
    public int SolutionIndex { get; }
}
