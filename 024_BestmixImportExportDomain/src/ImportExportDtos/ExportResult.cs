/*
 * Outcome of an export run: log entries, each produced payload with its file path, and a success
 * flag.
 */
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.ImportExport.Domain.DomainInterfaces;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ExportResult
{
    public List<ImportExportLog>? Log { get; set; }
    public List<ImportExportWithFilePath>? ExportData { get; set; }
    public bool Success { get; set; }
}
