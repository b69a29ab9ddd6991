/*
 * Carries two flags for building material bin-allocation rows. The constructor copies them into
 * get-only properties, so they cannot change afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialBinAllocationRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialBinAllocationRowsArg(
        bool isSolutionAvailable,
        bool applyStock)
    {
        IsSolutionAvailable = isSolutionAvailable;
        ApplyStock = applyStock;
    }

    public bool IsSolutionAvailable { get; }
    public bool ApplyStock { get; }
}
