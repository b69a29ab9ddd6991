/*
 * An argument with no data: the empty constructor has nothing to set.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialContractRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialContractRowsArg()
    {
    }
}
