/*
 * Contract for holding settable, nullable report data.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasReportData
{
    IReportData? ReportData { get; set; }
}
