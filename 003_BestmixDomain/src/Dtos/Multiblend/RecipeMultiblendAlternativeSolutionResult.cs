/*
 * Holds one alternative solution of a multiblend optimization: its index, its price and a list of
 * per-material consumption values by dimension and site. CreateResult builds the result from
 * blob-valued constraints that expose material, site, dimension and consumption. It copies each
 * constraint into a ConsumptionValue, in the order the sequence yields them.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendAlternativeSolutionResult
    {
        public static RecipeMultiblendAlternativeSolutionResult CreateResult<T>(int index, double multiblendPrice, int currentDimensionId, IEnumerable<T> materialConstraints) 
            where T : BlobValue, 
                IHasMaterialTypedId,
                IHasSite,
                IHasDimension,
                IHasConsumption
        {
            var result = new RecipeMultiblendAlternativeSolutionResult(index, multiblendPrice);
            // A constraint without its own dimension takes currentDimensionId; for example,
            // DimensionId null with currentDimensionId 5 stores 5. An empty sequence leaves the
            // list empty.
            result.MaterialConsumption.AddRange(materialConstraints.Select(x =>  new RecipeMultiblendAlternativeSolutionResult.ConsumptionValue(x.MaterialTypedId, x.DimensionId ?? currentDimensionId, x.SiteId, x.Consumption)));

            return result;
        }

        public RecipeMultiblendAlternativeSolutionResult(int index, double multiblendPrice)
        {
            Index = index;
            MultiblendPrice = multiblendPrice;
            MaterialConsumption = new List<ConsumptionValue>();
        }

        public int Index { get; }
        public double MultiblendPrice { get; }
        /// <summary>
        /// Settable, so it may be replaced or set to null after construction.
        /// </summary>
        public List<ConsumptionValue> MaterialConsumption { get; set; }

        public class ConsumptionValue
        {
            public NorrorelTypedId MaterialTypedId { get; }
            /// <summary>
            /// Dimension and site stay settable after construction, while material and consumption
            /// are fixed; a null consumption is kept as null.
            /// </summary>
            public int? DimensionId { get; set; }
            public int SiteId { get; set; }
            public double? Consumption { get; }

            public ConsumptionValue(NorrorelTypedId materialTypedId, int? dimensionId, int siteId, double? consumption)
            {
                MaterialTypedId = materialTypedId;
                DimensionId = dimensionId;
                SiteId = siteId;
                Consumption = consumption;
            }
        }
    }
}
