/*
 * Sets the market price of a material at a site and dimension, with the same members as the
 * contract stock price argument. The nullable double lets null be passed as NewValue.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialMarketPriceValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialMarketPriceValueArg(NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int dimensionId,
        double? newValue)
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
