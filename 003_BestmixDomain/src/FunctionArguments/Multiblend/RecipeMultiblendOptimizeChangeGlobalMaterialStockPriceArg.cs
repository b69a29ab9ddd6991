/*
 * Identifies which global stock price to change, by material, site and concentrate flag, with no
 * dimension. In this constructor the site comes before the concentrate flag, unlike in the market
 * price argument.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg(NorrorelTypedId materialTypedId, int siteId, bool isConcentrate)
        {
            MaterialTypedId = materialTypedId;
            SiteId = siteId;
            IsConcentrate = isConcentrate;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public int SiteId { get; }
        public bool IsConcentrate { get; }
    }
}
