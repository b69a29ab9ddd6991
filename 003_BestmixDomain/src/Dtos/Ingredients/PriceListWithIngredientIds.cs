/*
 * Pairs an IngredientPricelist with a set of ingredient ids; the HashSet keeps each id only once.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Ingredients
{
    public class PriceListWithIngredientIds
    {
        public IngredientPricelist PriceList { get; set; }
        public HashSet<int> IngredientIds { get; set; }
    }
}
