/*
 * Identifies which global market price to change, by material, concentrate flag, site and
 * dimension, and carries no field name or new value. The constructor order is material,
 * concentrate flag, site, dimension.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketPriceArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialMarketPriceArg(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int dimensionId)
        {
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
            SiteId = siteId;
            DimensionId = dimensionId;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public bool IsConcentrate { get; }
        public int SiteId { get; }
        public int DimensionId { get; }
    }
}
