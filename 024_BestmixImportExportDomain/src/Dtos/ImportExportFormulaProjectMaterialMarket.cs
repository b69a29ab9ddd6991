/*
 * Pairs one GlobalSite market constraint with a list of per-site market constraints of that type.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectMaterialMarket
{
    public ImportExportFormulaProjectGlobalMarketConstraintForSite GlobalSite { get; set; }
    public List<ImportExportFormulaProjectGlobalMarketConstraintForSite> Sites { get; set; }
}
