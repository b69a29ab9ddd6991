/*
 * Holds a material's market constraint for one site: price, consumption, minimum and maximum, a
 * cost unit with CostFrom and CostTill, and a lower and upper price.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectGlobalMarketConstraintForSite
{
    public string SiteCode { get; set; }
    public double? Price { get; set; }
    public double? Consumption { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? CostUnit { get; set; }
    public double? CostFrom { get; set; }
    public double? CostTill { get; set; }
    public double? LowerPrice { get; set; }
    public double? UpperPrice { get; set; }
}
