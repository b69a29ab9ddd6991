/*
 * Exposes a settable collection of allergen selection values.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasAllergenSelections
{
    AllergenSelectionValueCollection AllergenSelectionValues { get; set; }
}
