/*
 * Contract for a settable ingredient id and a read-only, nullable ListIngredient.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasIngredient
{
    int IngredientId { get; set; }

    ListIngredient? Ingredient { get; }
}
