/*
 * Carries the solver kind for the single-blend case and a parallel flag for the sensitivity
 * calculation. Both are required and fixed by the constructor.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendCalculateSensitivityArg : CustomFunctionArgument
{
    public RecipeMultiblendCalculateSensitivityArg(SolverKind solverKindSingleblend, bool inParallel)
    {
        SolverKindSingleblend = solverKindSingleblend;
        InParallel = inParallel;
    }

    public SolverKind SolverKindSingleblend { get; }
    public bool InParallel { get; }
}
