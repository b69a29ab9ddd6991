/*
 * Carries a single stock subtype name for position monitor rows, stored as given; a null or empty
 * name is not rejected.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialPositionMonitorRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialPositionMonitorRowsArg(
        string stockSubTypeName)
    {
        StockSubTypeName = stockSubTypeName;
    }

    public string StockSubTypeName { get; }
}
