/*
 * Carries the selected dimension and site ids, a value option name and a decimal count for
 * consolidated consumption rows in a snapshot comparison. All four are required, fixed at
 * construction and not validated.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg(
        int selectedDimensionId,
        int selectedSiteId,
        string valueOptionName,
        int numberOfDecimals)
    {
        SelectedDimensionId = selectedDimensionId;
        SelectedSiteId = selectedSiteId;
        ValueOptionName = valueOptionName;
        NumberOfDecimals = numberOfDecimals;
    }

    public int SelectedDimensionId { get; }
    public int SelectedSiteId { get; }
    public string ValueOptionName { get; }
    public int NumberOfDecimals { get; }
}
