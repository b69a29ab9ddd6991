/*
 * Contract for a nullable net batch weight, its Visual counterpart and a read-only, non-nullable
 * evaporation factor.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasNetBatchWeight
    {
        double? NetBatchWeight { get; set; }

        double? VisualNetBatchWeight { get; set; }

        double EvaporationFactor { get; }
    }
}
