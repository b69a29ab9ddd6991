/*
 * Pairs an IImportExport payload with an id; ImportExport starts as null until set.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ImportExportWithId
{
    public int Id { get; set; }
    public IImportExport ImportExport { get; set; } = null!;
}
