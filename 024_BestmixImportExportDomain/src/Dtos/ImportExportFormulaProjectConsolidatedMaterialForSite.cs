/*
 * Holds one site's consumption of a consolidated material, with an optional minimum and maximum.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectConsolidatedMaterialForSite
{
    public string SiteCode { get; set; }
    public double? Consumption { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}
