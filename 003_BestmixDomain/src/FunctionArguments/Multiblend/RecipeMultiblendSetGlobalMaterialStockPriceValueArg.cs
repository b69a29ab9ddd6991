/*
 * Carries the inputs for setting one material's stock price at a site and dimension as an
 * immutable argument: every value is fixed by the constructor and exposed through get-only
 * properties, and NewValue may be null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialStockPriceValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialStockPriceValueArg(NorrorelTypedId materialTypedId, bool isConcentrate,
        int siteId, int dimensionId, double? newValue)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        DimensionId = dimensionId;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public int SiteId { get; }
    public int DimensionId { get; }
    public double? NewValue { get; }
}
