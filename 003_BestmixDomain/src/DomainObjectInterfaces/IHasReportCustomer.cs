/*
 * Contract for a settable nullable report customer id and its read-only nullable ListCustomer.
 */
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasReportCustomer
    {
        int? ReportCustomerId { get; set; }

        ListCustomer? ReportCustomer { get; }
    }
}
