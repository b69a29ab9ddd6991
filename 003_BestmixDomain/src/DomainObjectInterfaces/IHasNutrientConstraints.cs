/*
 * Contract for exposing a read-only collection of nutrient constraints.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasNutrientConstraints
{
    NutrientConstraintCollection NutrientConstraints { get; }
}
