/*
 * Record holding a price list id and a site id, compared by value.
 */
namespace Bestmix.Domain.Dtos
{
    public record PriceListSiteKey(int PricelistId, int SiteId)
    {
    }

}
