
/*
 * Contract for a read-only nullable dry matter value plus an analysis-presence check.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDryMatterOverlay
{
    double? DryMatterValue { get; }

    bool HasAnalysis();
}
