/*
 * Identifies which global contract stock price to change, by material, concentrate flag, site and
 * dimension. It carries no field name or new value, only the location, and every value is fixed at
 * construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPriceArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPriceArg(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int dimensionId)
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
