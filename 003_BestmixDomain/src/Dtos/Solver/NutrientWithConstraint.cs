/*
 * Abstract, memberless base shared by the total, basis and concentrate nutrient subclasses.
 */
namespace Bestmix.Domain.Dtos.Solver;

public abstract class NutrientWithConstraint : WithConstraint
{
}
