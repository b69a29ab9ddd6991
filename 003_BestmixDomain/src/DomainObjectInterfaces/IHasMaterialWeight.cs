/*
 * Contract for a nullable material weight and its settable Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialWeight
    {
        double? MaterialWeight { get; set; }

        double? VisualMaterialWeight { get; set; }
    }
}
