/*
 * Contract for settable Visual forms of the minimum, maximum, lower and upper limits, and of the
 * root minimum and root maximum.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasMaterialConstraintsDecoration
{
    double? VisualMinimum { get; set; }

    double? VisualMaximum { get; set; }

    double? VisualLowerLimit { get; set; }

    double? VisualUpperLimit { get; set; }

    double? VisualRootMinimum { get; set; }

    double? VisualRootMaximum { get; set; }
}
