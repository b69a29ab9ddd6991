/*
 * Contract for a settable collection of packaging property selections.
 */
using Bestmix.Domain.Blobs.Packaging;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasPackagingPropertySelection
{
    PackagingPropertySelectionValueCollection PackagingPropertySelections { get; set; }
}
