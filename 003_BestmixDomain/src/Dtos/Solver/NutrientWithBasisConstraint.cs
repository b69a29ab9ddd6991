/*
 * Memberless subclass of NutrientWithConstraint; its type is its only distinction.
 */
namespace Bestmix.Domain.Dtos.Solver;

public class NutrientWithBasisConstraint : NutrientWithConstraint
{
}
