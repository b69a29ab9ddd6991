/*
 * Contract for a read-only flag that says whether the object is a concentrate.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasIsConcentrate
    {
        bool IsConcentrate { get; }
    }
}
