/*
 * Gives an optional dimension id for building external sum overview rows. It is null when the
 * caller omits it.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildExternalSumOverviewRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildExternalSumOverviewRowsArg(int? dimensionId = null)
        {
            DimensionId = dimensionId;
        }

        public int? DimensionId { get; }
    }
}
