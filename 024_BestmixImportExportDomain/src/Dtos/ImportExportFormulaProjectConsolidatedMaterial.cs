/*
 * Groups one material, by code and customer, with one GlobalSite entry and a list of per-site
 * entries of the same type.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectConsolidatedMaterial
{
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialDescription { get; set; }
    public ImportExportFormulaProjectConsolidatedMaterialForSite GlobalSite { get; set; }
    public List<ImportExportFormulaProjectConsolidatedMaterialForSite> Sites { get; set; }
}
