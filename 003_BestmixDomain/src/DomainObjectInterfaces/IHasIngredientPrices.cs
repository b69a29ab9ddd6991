/*
 * Contract for an object with a unit and customer that exposes a read-only price list id and its
 * settable price value collection.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasIngredientPrices : IHasUnit, IHasCustomer, IHasCustomerId
{
    int IngredientPricelistId { get; }

    IngredientPriceValueCollection IngredientPriceValues { get; set;}
}
