/*
 * Describes a product included in a production order composition: code, site and version, batch
 * weight, allocated quantity and percentage, plus a NorrorelTypedId for the material.
 */
using Norrorel.Framework.Core;

namespace Bestmix.ImportExport.Domain.Dtos;

public sealed class ImportExportProductionOrderIncludeCompositionValue
{
    public string ProductCode { get; set; }
    public string ProductSiteCode { get; set; }
    public int? ProductVersion { get; set; }
    public double? ProductBatchWeight { get; set; }
    public double? AllocatedQuantity { get; set; }
    public double? Percentage { get; set; }
    public NorrorelTypedId MaterialTypedId { get; set; }
}
