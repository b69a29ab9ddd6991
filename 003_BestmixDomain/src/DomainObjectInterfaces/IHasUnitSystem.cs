/*
 * A get-only int unit system id together with its ListUnitSystem object.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUnitSystem
    {
        int UnitSystemId { get; }

        ListUnitSystem UnitSystem { get; }
    }
}
