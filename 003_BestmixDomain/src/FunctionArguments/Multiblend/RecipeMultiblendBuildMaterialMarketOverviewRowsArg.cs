/*
 * Carries an optional data language id and dimension id for building market overview rows. Each
 * defaults to null when omitted and stays fixed afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialMarketOverviewRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialMarketOverviewRowsArg(
        int? dataLanguageId = null,
        int? dimensionId = null)
    {
        DataLanguageId = dataLanguageId;
        DimensionId = dimensionId;
    }

    public int? DataLanguageId { get; }
    public int? DimensionId { get; }
}
