/*
 * Contract for a non-nullable production factor paired with a nullable Visual counterpart.
 */
#nullable enable  

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProductionFactor 
    {
        double ProductionFactor { get; set; }

        double? VisualProductionFactor { get; set; }
    }
}
