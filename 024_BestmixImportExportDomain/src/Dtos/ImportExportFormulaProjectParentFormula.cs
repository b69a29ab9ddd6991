/*
 * Identifies a parent formula of a project material by type name, code, customer, site and
 * version, with its description.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectParentFormula
{
    public string MaterialTypeName { get; set; }
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public string MaterialDescription { get; set; }
}
