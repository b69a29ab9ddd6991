/*
 * Holds ingredient price lists keyed by id, plus their site and customer overlays in two-level
 * dictionaries; the constructor creates each collection empty so callers can add entries without
 * null checks.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchPostProcessingIngredientPricelistData
{
    public BatchPostProcessingIngredientPricelistData()
    {
        IngredientPricelistById = new();
        SiteOverlaysByPriceListIdBySiteId = new();
        CustomerOverlaysByPriceListIdByCustomerId = new();
    }

    public Dictionary<int, IngredientPricelist> IngredientPricelistById { get; set; }

    public Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>> SiteOverlaysByPriceListIdBySiteId { get; set; }

    public Dictionary<int, Dictionary<int, IngredientPricelistCustomerOverlay>> CustomerOverlaysByPriceListIdByCustomerId { get; set; }
}
