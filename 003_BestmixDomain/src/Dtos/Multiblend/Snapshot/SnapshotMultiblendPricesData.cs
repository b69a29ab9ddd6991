/*
 * Holds a dimension's changed prices, serialized to JSON once when the object is constructed; the
 * setter allows the string to be replaced later.
 */
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Multiblend.Snapshot
{
    public class SnapshotMultiblendPricesData
    {
        public SnapshotMultiblendPricesData(RecipeMultiblendDimensionData dimensionData)
        {
            ChangedPricesJson = dimensionData.DimensionFormulaRelatedData.ChangedPrices.ToJson();
        }

        public string ChangedPricesJson { get; set; }
    }
}
