namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

/// <summary>
/// The result of an import preview: the ids of the temporarily stored entities it created.
/// </summary>
public interface IImportPreviewResult
{
    List<int>? TempStoreIds { get; set; }
}
