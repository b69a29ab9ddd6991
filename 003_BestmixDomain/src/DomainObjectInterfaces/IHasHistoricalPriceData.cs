/*
 * Extends IHasHistoricalPrice with a currency id, a total product price and settable Visual
 * overlay prices.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasHistoricalPriceData : IHasHistoricalPrice
    {
        int? CurrencyId { get; }

        double? TotalPriceOnProduct { get; }

        double? VisualOverlayPrice { get; set; }

        double? VisualOverlayPriceOverride { get; set; }
    }
}
