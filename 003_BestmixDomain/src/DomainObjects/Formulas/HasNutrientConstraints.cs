/*
 * Wraps a nutrient constraint collection for IHasNutrientConstraints; only the constructor
 * supplies it, and it cannot be replaced from outside.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjects.Formulas;
public class HasNutrientConstraints(NutrientConstraintCollection nutrientConstraints) : IHasNutrientConstraints
{
    public NutrientConstraintCollection NutrientConstraints { get; private set; } = nutrientConstraints;
}
