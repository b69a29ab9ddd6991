/*
 * Wraps an analysis filter value so it can sit inside a product filter switch.
 */
namespace Bestmix.ImportExport.Domain.Dtos.Filter;

public class ImportExportFormulaAnalysisFilter
{
    public ImportExportAnalysisFilterValue Value { get; set; }
}
