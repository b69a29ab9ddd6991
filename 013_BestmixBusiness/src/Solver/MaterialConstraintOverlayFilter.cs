using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Solver;

/// <summary>
/// Decides which material constraints of a formula get a solver column. The main formula's
/// constraint on a material overlays the formula's own constraint, as the constraint rows do
/// (<c>(IHasMaterialConstraint)mainConstraint ?? materialConstraint</c>).
/// </summary>
public static class MaterialConstraintOverlayFilter
{
    /// <summary>
    /// A constraint is taken when the constraint in force is used: the main formula's constraint
    /// when one overlays it (a main constraint is always used), otherwise its own. A material the
    /// optimizer may not use (<see cref="MaterialConstraint.AvailableForOptimizer"/>) is left out,
    /// as the constraint rows leave it out.
    /// </summary>
    public static bool ShouldOverlay(MaterialConstraint materialConstraint, MainMaterialConstraint? mainMaterialConstraint)
    {
        var constraintInForce = (IHasMaterialConstraint?)mainMaterialConstraint ?? materialConstraint;

        return constraintInForce.Use && materialConstraint.AvailableForOptimizer;
    }
}
