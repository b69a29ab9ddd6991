namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// The result of a formula for one dimension (period): its composition and analysis.
/// </summary>
public class ImportExportFormulaDimension
{
    public string DimensionCode { get; set; }
    public List<ImportExportCompositionValue> Composition { get; set; }
    public List<ImportExportAnalysisValue> Analysis { get; set; }
}
