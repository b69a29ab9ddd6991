/*
 * Exposes a read-only collection of claim values.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasClaims
{
    ClaimsCollection ClaimValues { get; }
}
