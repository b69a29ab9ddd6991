/*
 * An ExportResult tagged with the id of the communication route it was produced for.
 */
namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ExportProductResult : ExportResult
{
    public int CommunicationRouteId { get; set; }
}
