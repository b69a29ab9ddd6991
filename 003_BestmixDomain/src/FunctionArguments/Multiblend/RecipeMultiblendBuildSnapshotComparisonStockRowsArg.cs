/*
 * Carries the same four inputs as the other snapshot comparison arguments plus a stock type name,
 * all required and set once by the constructor. StockType is a plain string, so no set of allowed
 * values is enforced here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildSnapshotComparisonStockRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildSnapshotComparisonStockRowsArg(
        int selectedDimensionId,
        int selectedSiteId,
        string valueOptionName,
        int numberOfDecimals,
        string stockType)
    {
        SelectedDimensionId = selectedDimensionId;
        SelectedSiteId = selectedSiteId;
        ValueOptionName = valueOptionName;
        NumberOfDecimals = numberOfDecimals;
        StockType = stockType;
    }

    public int SelectedDimensionId { get; }
    public int SelectedSiteId { get; }
    public string ValueOptionName { get; }
    public int NumberOfDecimals { get; }
    public string StockType { get; }
}
