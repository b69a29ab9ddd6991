/*
 * Carries the market-consumption flag plus an optional data language id and dimension id for
 * building consumption overview rows.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg(
        bool isMarketConsumption,
        int? dataLanguageId = null,
        int? dimensionId = null)
    {
        IsMarketConsumption = isMarketConsumption;
        DataLanguageId = dataLanguageId;
        DimensionId = dimensionId;
    }

    public bool IsMarketConsumption { get; }
    public int? DataLanguageId { get; }
    public int? DimensionId { get; }
}
