/*
 * Pairs one GlobalSite consumption constraint with a list of per-site consumption constraints of
 * the same type.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectMaterialConsumption
{
    public ImportExportFormulaProjectGlobalConsumptionConstraintForSite GlobalSite { get; set; }
    public List<ImportExportFormulaProjectGlobalConsumptionConstraintForSite> Sites { get; set; }
}
