/*
 * Gathers the state for saving items as ingredients during batch post-processing. Id sets and
 * per-price-list site and customer id sets describe what to look up. A permission object records
 * what may be read or updated. Six dictionaries keyed by domain key collect the ingredients, price
 * lists and overlays to save.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchPostProcessingSaveAsIngredientData
{
    /// <summary>
    /// Every collection and the permission object are created here and the properties are get-only,
    /// so they can be filled but never replaced or set to null.
    /// </summary>
    public BatchPostProcessingSaveAsIngredientData()
    {
        IngredientIds = [];
        IngredientPricelistIds = [];
        PricelistOverlaySiteIdsByPriceListId = [];
        PricelistOverlayCustomerIdsByPriceListId = [];
        ProductSourceTypeNameByIngredientTemplateId = [];

        PermissionData = new();

        IngredientsToSaveByDomainKey = [];
        IngredientCustomerOverlaysToSaveByDomainKey = [];
        IngredientSiteOverlaysToSaveByDomainKey = [];
        IngredientPricelistsToSaveByDomainKey = [];
        IngredientPricelistCustomerOverlaysToSaveByDomainKey = [];
        IngredientPricelistSiteOverlaysToSaveByDomainKey = [];
    }

    public HashSet<int> IngredientIds { get; }

    public HashSet<int> IngredientPricelistIds { get; }

    public Dictionary<int, HashSet<int>> PricelistOverlaySiteIdsByPriceListId { get; }

    public Dictionary<int, HashSet<int>> PricelistOverlayCustomerIdsByPriceListId { get; }

    public Dictionary<int, string> ProductSourceTypeNameByIngredientTemplateId { get; }

    public BatchPostProcessingSaveAsIngredientPermissionData PermissionData { get; }

    /// <summary>
    /// Keying by domain key means a second Add with the same key throws, while indexer assignment
    /// replaces the earlier entry.
    /// </summary>
    public Dictionary<string, Ingredient> IngredientsToSaveByDomainKey { get; }

    public Dictionary<string, IngredientCustomerOverlay> IngredientCustomerOverlaysToSaveByDomainKey { get; }

    public Dictionary<string, IngredientSiteOverlay> IngredientSiteOverlaysToSaveByDomainKey { get; }

    public Dictionary<string, IngredientPricelist> IngredientPricelistsToSaveByDomainKey { get; }

    public Dictionary<string, IngredientPricelistCustomerOverlay> IngredientPricelistCustomerOverlaysToSaveByDomainKey { get; }

    public Dictionary<string, IngredientPricelistSiteOverlay> IngredientPricelistSiteOverlaysToSaveByDomainKey { get; }
}
