using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

/// <summary>
/// Target for adding ingredients from a product master.
/// </summary>
public interface IHasAddIngredientsFromProductMaster
{
    CompositionValueCollection Composition { get; }
    MaterialConstraintCollection MaterialConstraints { get; }

    double? BatchWeight { get; set; }
    /// <summary>
    /// Read-only flag reporting whether the composition is absolute rather than relative.
    /// </summary>
    bool HasAbsoluteComposition { get; }

    /// <summary>
    /// Special purpose, don't use in standard logic
    /// </summary>
    double? BatchWeightOverride { get; set; }
}
