/*
 * Contract for a settable, nullable collection of report definition selections, along with the
 * read-only domain type that those selections apply to.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasReportDefinitionSelections
    {
        ReportDefinitionSelectionValueCollection? ReportDefinitionSelections { get; set; }

        NorrorelDomainType ForDomainType { get; }
    }
}
