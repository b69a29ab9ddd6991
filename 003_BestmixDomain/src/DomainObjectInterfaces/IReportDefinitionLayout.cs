/*
 * One settable ReportDefinitionLayout named Layout, which can only be replaced as a whole.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IReportDefinitionLayout
    {
        ReportDefinitionLayout Layout { get; set; }
    }
}
