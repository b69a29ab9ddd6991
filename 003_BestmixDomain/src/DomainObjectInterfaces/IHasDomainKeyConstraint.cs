/*
 * Contract for exposing a nullable, read-only domain key constraint string.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasDomainKeyConstraint
    {
        string? DomainKeyConstraint { get; }
    }
}
