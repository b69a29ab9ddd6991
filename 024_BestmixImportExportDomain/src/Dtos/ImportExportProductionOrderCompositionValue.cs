/*
 * Extends a composition value with lot, storage, site, status, packaging, reference, date and
 * price details for a production order line.
 */
using Newtonsoft.Json;
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportProductionOrderCompositionValue : ImportExportCompositionValue
{
    [JsonProperty(Required = Required.Always)]
    public string LotCode { get; set; }
    public string StorageBin { get; set; }
    public string StorageLocation { get; set; }
    public string LotDescription { get; set; }
    public string SiteCode { get; set; }
    public string StatusCode { get; set; }
    public string PackagingCode { get; set; }
    public string InternalReference { get; set; }
    public string ExternalReference { get; set; }
    public DateTime? IntakeDate { get; set; }
    public DateTime? ShelflifeDate { get; set; }
    public double? MaterialPrice { get; set; }
    /// <summary>
    /// Declared nullable, yet Required.Always rejects a missing or null value on read, so every
    /// instance deserialized from JSON carries a quantity.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public double? AllocatedQuantity { get; set; }
    public double? ProductBatchWeight { get; set; }
}
