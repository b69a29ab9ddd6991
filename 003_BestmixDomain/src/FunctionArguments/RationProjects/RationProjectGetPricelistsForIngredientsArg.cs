/*
 * Like the overlay argument but without sites: one set of price list ids and one set of ingredient
 * ids, both fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.RationProjects;

public class RationProjectGetPricelistsForIngredientsArg : CustomFunctionArgument
{
    public RationProjectGetPricelistsForIngredientsArg(HashSet<int> priceListIds, HashSet<int> ingredientIds)
    {
        PriceListIds = priceListIds;
        IngredientIds = ingredientIds;
    }

    public HashSet<int> PriceListIds { get; }
    public HashSet<int> IngredientIds { get; }
}
