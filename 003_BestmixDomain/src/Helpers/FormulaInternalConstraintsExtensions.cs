using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Helpers;

public static class FormulaInternalConstraintsExtensions
{
    /// <summary>
    /// Gives every internal material constraint of the formula's own list a material part to
    /// work on: a constraint loaded without one gets an empty ExtraConstraints, and a missing
    /// numerator or denominator list becomes an empty list. The batch change-composition steps
    /// that follow read Constraints.NumeratorConstraints of each internal constraint directly.
    /// </summary>
    public static void FillFormulaInternalConstraintsWithEmptyMaterial(this Formula formula)
    {
        if (formula.FormulaInternalMaterialConstraints == null)
            return;

        foreach (var internalConstraint in formula.FormulaInternalMaterialConstraints)
        {
            internalConstraint.Constraints ??= new ExtraConstraints();
            internalConstraint.Constraints.NumeratorConstraints ??= new ExtraConstraintValueCollection();
            internalConstraint.Constraints.DenominatorConstraints ??= new ExtraConstraintValueCollection();
        }
    }
}
