/*
 * Combines the basal and regular quantity contracts and adds a read-only nullable product
 * evaporation factor.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProductionOrderQuantities : IHasBasalQuantity, IHasQuantity
    {
        double? ProductEvaporationFactor { get; }
    }
}
