/*
 * A get-only int unit id together with its ListUnit object.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUnit
    {
        int UnitId { get; }

        ListUnit Unit { get; }
    }
}
