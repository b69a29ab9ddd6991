/*
 * Pairs one GlobalSite stock constraint with a list of per-site stock constraints of that type.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectMaterialStock
{
    public ImportExportFormulaProjectGlobalStockConstraintForSite GlobalSite { get; set; }
    public List<ImportExportFormulaProjectGlobalStockConstraintForSite> Sites { get; set; }
}
