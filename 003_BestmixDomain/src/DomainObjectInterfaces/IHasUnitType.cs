/*
 * The unit type given both as a BestmixUnitType and as a name string, both get-only.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUnitType
    {
        BestmixUnitType UnitType { get; }

        string UnitTypeName { get; }
    }
}
