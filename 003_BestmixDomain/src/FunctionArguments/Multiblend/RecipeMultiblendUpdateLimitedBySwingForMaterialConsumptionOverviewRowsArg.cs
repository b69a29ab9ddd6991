/*
 * Wraps a material consumption overview row collection as the sole argument for updating
 * limited-by-swing values; the collection is set once and exposed read-only.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRowsArg(
        RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows)
    {
        ConsumptionRows = consumptionRows;
    }

    public RecipeMultiblendMaterialConsumptionOverviewRowCollection ConsumptionRows { get; }
}
