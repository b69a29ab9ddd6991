/*
 * Contract for the settable Visual minimum, maximum and lower and upper limits of a nutrient
 * constraint.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasNutrientConstraintsDecoration
{
    double? VisualMinimum { get; set; }

    double? VisualMaximum { get; set; }

    double? VisualLowerLimit { get; set; }

    double? VisualUpperLimit { get; set; }

    /// <summary>
    /// This and the five flags after it are nullable, one each for minimum, maximum, the two
    /// limits, target and supply, so each has three states: true, false or not set.
    /// </summary>
    bool? MinimumFromEquation { get; set; }

    bool? MaximumFromEquation { get; set; }

    bool? LowerLimitFromEquation { get; set; }

    bool? UpperLimitFromEquation { get; set; }

    bool? TargetFromEquation { get; set; }

    bool? SupplyFromEquation { get; set; }
}
