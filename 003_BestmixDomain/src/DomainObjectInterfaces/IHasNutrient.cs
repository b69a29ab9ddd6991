/*
 * Contract for a read-only nutrient id and its nullable ListNutrient.
 */
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasNutrient
{
    int NutrientId { get; }

    ListNutrient? Nutrient { get; }
}
