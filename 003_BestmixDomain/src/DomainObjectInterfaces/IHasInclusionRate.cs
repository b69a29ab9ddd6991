/*
 * Contract for a read-only nullable inclusion rate and its Visual counterpart.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasInclusionRate
{
    double? InclusionRate { get; }

    double? VisualInclusionRate { get; }
}
