/*
 * Contract for four settable integer id lists that group report parameters into all, input, result
 * and on-top sets. Each is declared non-nullable, so implementers are expected to hand out a list
 * rather than null.
 */
using System.Collections.Generic;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasInputResultOnTopParameters
    {
        List<int> ReportParameterIds { get; set; }

        List<int> ReportInputParameterIds { get; set; }

        List<int> ReportResultParameterIds { get; set; }

        List<int> ReportParameterOnTopIds { get; set; }
    }
}
