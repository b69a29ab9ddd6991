/*
 * Contract for a nullable density paired with a settable Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasDensity
    {
        double? Density { get; set; }

        double? VisualDensity { get; set; }
    }
}
