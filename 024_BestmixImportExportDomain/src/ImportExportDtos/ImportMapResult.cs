/*
 * Success flag and the typed ids produced by an import mapping, set through the constructor or
 * init only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ImportMapResult(bool success, List<NorrorelTypedId> mappedIds)
{
    public bool Success { get; init; } = success;
    public List<NorrorelTypedId> MappedIds { get; init; } = mappedIds;
}
