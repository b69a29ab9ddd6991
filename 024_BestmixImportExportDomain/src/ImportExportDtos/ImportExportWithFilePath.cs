/*
 * Pairs an IImportExport payload and an id with a file path; callers must set FilePath and
 * ImportExport, which start as null.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ImportExportWithFilePath
{
    public string FilePath { get; set; } = null!;
    public IImportExport ImportExport { get; set; } = null!;
    public int Id { get; set; }
}
