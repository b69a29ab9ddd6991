/*
 * Exposes a read-only collection of allergen values.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasAllergens
{
    AllergensCollection AllergenValues { get; }
}
