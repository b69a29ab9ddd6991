/*
 * Contract for a read-only flag that says whether a historical price exists.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasHistoricalPrice
    {
        bool HasHistoricalPrice { get; }
    }
}
