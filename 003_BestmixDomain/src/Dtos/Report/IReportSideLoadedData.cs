/*
 * Extra report data tied to one entity by its id.
 */
namespace Bestmix.Domain.Dtos.Report;

public interface IReportSideLoadedData
{
    int EntityId { get; }
}
