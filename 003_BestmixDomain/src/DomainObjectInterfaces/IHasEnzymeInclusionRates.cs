/*
 * Contract for exposing a read-only collection of enzyme inclusion rates.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasEnzymeInclusionRates
{
    EnzymeInclusionRateCollection EnzymeInclusionRates { get; }
}
