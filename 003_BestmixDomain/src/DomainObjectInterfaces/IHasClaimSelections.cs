/*
 * Exposes a settable collection of claim selection values.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasClaimSelections
{
    ClaimSelectionValueCollection ClaimSelectionValues { get; set; }
}
