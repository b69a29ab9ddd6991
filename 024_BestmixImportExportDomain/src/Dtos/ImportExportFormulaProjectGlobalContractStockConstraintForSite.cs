/*
 * Holds a material's contract stock constraint for one site: contract stock price and quantity,
 * consumption, minimum and maximum, a cost unit with CostFrom and CostTill, and a lower and upper
 * price.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectGlobalContractStockConstraintForSite
{
    public string SiteCode { get; set; }
    public double? ContractStockPrice { get; set; }
    public double? ContractStock { get; set; }
    public double? Consumption { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? CostUnit { get; set; }
    public double? CostFrom { get; set; }
    public double? CostTill { get; set; }
    public double? LowerPrice { get; set; }
    public double? UpperPrice { get; set; }
}
