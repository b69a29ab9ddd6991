/*
 * Combines the min/max, limit and visual decoration contracts into one material constraint. Its
 * type is exposed both as an enum and as a name string, and both are settable.
 */
using Bestmix.Domain.NorrorelEnums;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialConstraint : IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasMaterialConstraintsDecoration
    {
        BestmixFormulaMaterialConstraintType ConstraintType { get; set; }

        string ConstraintTypeName { get; set; }
    }
}
