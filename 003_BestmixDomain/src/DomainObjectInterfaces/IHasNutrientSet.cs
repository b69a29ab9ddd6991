/*
 * Contract for a settable nutrient set id and its read-only, nullable ListNutrientSet.
 */
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasNutrientSet
{
    int NutrientSetId { get; set; }

    ListNutrientSet? NutrientSet { get; }
}
