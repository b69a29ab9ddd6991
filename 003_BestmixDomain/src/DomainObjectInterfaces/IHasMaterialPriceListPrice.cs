/*
 * Contract for a material price list entry. It has the same currency and weight-unit ids, nullable
 * value and fixed cost, and read-only PriceVisualValue as the ingredient variant.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialPriceListPrice
    {
        int CurrencyId { get; set; }

        int PriceWeightUnitId { get; set; }
        
        PriceVisualValue? VisualValue { get; }

        double? Value { get; set; }

        double? FixedCostValue { get; set; }
    }
}
