/*
 * Pairs one GlobalSite contract stock constraint with a list of per-site contract stock
 * constraints of the same type.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectMaterialContractStock
{
    public ImportExportFormulaProjectGlobalContractStockConstraintForSite GlobalSite { get; set; }
    public List<ImportExportFormulaProjectGlobalContractStockConstraintForSite> Sites { get; set; }
}
