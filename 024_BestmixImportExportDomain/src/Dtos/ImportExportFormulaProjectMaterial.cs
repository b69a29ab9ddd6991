/*
 * Describes one material of a formula project: its type, identity and description, and whether it
 * is a concentrate. It also lists its parent formulas and four constraint groups (consumption,
 * market, stock and contract stock), each pairing one GlobalSite entry with a list of per-site
 * entries.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectMaterial
{
    public string MaterialTypeName { get; set; }
    public bool IsConcentrate { get; set; }
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public string MaterialDescription { get; set; }
    public List<ImportExportFormulaProjectParentFormula> ParentFormulas { get; set; }
    public ImportExportFormulaProjectMaterialConsumption Consumption { get; set; }
    public ImportExportFormulaProjectMaterialMarket Market { get; set; }
    public ImportExportFormulaProjectMaterialStock Stock { get; set; }
    public ImportExportFormulaProjectMaterialContractStock ContractStock { get; set; }
}
