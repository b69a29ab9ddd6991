/*
 * Contract for a price list entry: currency and weight-unit ids, nullable value and fixed cost,
 * and a read-only PriceVisualValue. Its members match IHasMaterialPriceListPrice exactly.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasIngredientPricelistPrice
    {
        int CurrencyId { get; set; }

        int PriceWeightUnitId { get; set; }

        PriceVisualValue? VisualValue { get; }

        double? Value { get; set; }

        double? FixedCostValue { get; set; }
    }
}
