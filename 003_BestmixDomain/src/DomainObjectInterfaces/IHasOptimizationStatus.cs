/*
 * Contract for a settable nullable optimization status name.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasOptimizationStatus
    {
        string? OptimizationStatusName { get; set; }
    }
}
