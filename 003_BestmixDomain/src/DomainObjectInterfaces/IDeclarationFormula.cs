/*
 * Read-only view of a formula for declarations: ids, composition, material constraints, and
 * product and blocked flags.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IDeclarationFormula
{
    int DatabaseId { get; }
    CompositionValueCollection Composition { get; }
    MaterialConstraintCollection MaterialConstraints { get; }
    bool IsProduct { get; }
    int ProductMasterId { get; }
    int SiteId { get; }
    bool BlockedRecipe { get; }
}
