/*
 * Holds a material's stock constraint for one site: stock price and stock, consumption, minimum
 * and maximum, a cost unit with CostFrom and CostTill, and a lower and upper price.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectGlobalStockConstraintForSite
{
    public string SiteCode { get; set; }
    public double? StockPrice { get; set; }
    public double? Stock { get; set; }
    public double? Consumption { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? CostUnit { get; set; }
    public double? CostFrom { get; set; }
    public double? CostTill { get; set; }
    public double? LowerPrice { get; set; }
    public double? UpperPrice { get; set; }
}
