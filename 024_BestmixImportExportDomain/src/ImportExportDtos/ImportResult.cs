/*
 * Base import outcome; Log is a public field rather than a property, and Success is a flag.
 */
using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ImportResult
{
    public IEnumerable<ImportExportLog>? Log;
    public bool Success { get; set; }
}
