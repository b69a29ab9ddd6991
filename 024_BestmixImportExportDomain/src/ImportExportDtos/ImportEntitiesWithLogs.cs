/*
 * Pairs imported list objects with log messages keyed by entity id, both fixed at construction;
 * the sequences are stored as given, so a lazy query runs again on each enumeration.
 */
using Norrorel.Framework.ListObjects;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;
	
public class ImportEntitiesWithLogs(
    IEnumerable<IListObject> importEntities,
    IEnumerable<(int Id, string Message)> entityIdsWithLogMessage)
{
    public IEnumerable<IListObject> ImportEntities { get; } = importEntities;
    public IEnumerable<(int Id, string Message)> EntityIdsWithLogMessage { get; } = entityIdsWithLogMessage;
}
