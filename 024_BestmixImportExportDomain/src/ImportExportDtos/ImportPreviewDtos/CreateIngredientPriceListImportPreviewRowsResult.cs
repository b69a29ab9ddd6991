/*
 * Result of preparing an ingredient price list import preview: log and success from an
 * ImportResult, the temp store ids, the price lists with their customer and site overlays, and
 * which ingredient ids were imported, both overall and per overlay site or customer id. The three
 * entity lists are marked DoNotSendToClient, while the preview rows and id maps are not.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ImportExport;

namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

public class CreateIngredientPriceListImportPreviewRowsResult : ImportResult, IImportPreviewResult
{
    public CreateIngredientPriceListImportPreviewRowsResult()
    {
    }

    public CreateIngredientPriceListImportPreviewRowsResult(ImportResult importResult, List<int> tempStoreIds, List<IngredientPricelist> ingredientPricelists,
        List<IngredientPricelistCustomerOverlay> ingredientPriceCustomerOverlays, List<IngredientPricelistSiteOverlay> ingredientPriceSiteOverlays,
        HashSet<int> mappedIngredientIds, Dictionary<int, List<int>> mappedIngredientIdsByOverlaySiteId, Dictionary<int, List<int>> mappedIngredientIdsByOverlayCustomerId)
    {
        Log = importResult.Log;
        Success = importResult.Success;
        TempStoreIds = tempStoreIds;
        IngredientPriceLists = ingredientPricelists;
        IngredientPriceListCustomerOverlays = ingredientPriceCustomerOverlays;
        IngredientPriceListSiteOverlays = ingredientPriceSiteOverlays;

        // The mapped ingredient id parameters are stored under Imported names; the HashSet holds
        // each id once, while the per-overlay lists can repeat ids.
        ImportedIngredientIds = mappedIngredientIds;
        ImportedIngredientsByOverlaySiteId = mappedIngredientIdsByOverlaySiteId;
        ImportedIngredientsByOverlayCustomerId = mappedIngredientIdsByOverlayCustomerId;
    }

    public List<int>? TempStoreIds { get; set; }

    /// <summary>
    /// These start as empty lists, so after the parameterless constructor they are empty rather
    /// than null.
    /// </summary>
    [DoNotSendToClient]
    public List<IngredientPricelist> IngredientPriceLists { get; set; } = [];

    [DoNotSendToClient]
    public List<IngredientPricelistCustomerOverlay> IngredientPriceListCustomerOverlays { get; set; } = [];

    [DoNotSendToClient]
    public List<IngredientPricelistSiteOverlay> IngredientPriceListSiteOverlays { get; set; } = [];

    public List<ImportIngredientPriceListPreviewRow> ImportIngredientPriceListPreviewRows { get; set; } = [];
    public HashSet<int>? ImportedIngredientIds { get; set; }
    public Dictionary<int, List<int>>? ImportedIngredientsByOverlaySiteId { get; set; }

    public Dictionary<int, List<int>>? ImportedIngredientsByOverlayCustomerId { get; set; }
}
