/*
 * Pairs a position monitor row collection with the site id whose prices are to be updated; unlike
 * the sibling price arguments, it has no dimension id.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateMaterialPositionMonitorPricesArg : CustomFunctionArgument
{
    public RecipeMultiblendUpdateMaterialPositionMonitorPricesArg(
        RecipeMultiblendMaterialPositionMonitorRowCollection materialRows, int siteId)
    {
        MaterialRows = materialRows;
        SiteId = siteId;
    }

    public RecipeMultiblendMaterialPositionMonitorRowCollection MaterialRows { get; }
    public int SiteId { get; }
}
