/*
 * Custom function argument holding three get-only id sets for price lists, sites and ingredients;
 * being HashSets, each holds an id at most once.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.RationProjects;

public class RationProjectGetPricelistOverlaysForIngredientsArg : CustomFunctionArgument
{
    public RationProjectGetPricelistOverlaysForIngredientsArg(HashSet<int> priceListIds, HashSet<int> siteIds, HashSet<int> ingredientIds)
    {
        PriceListIds = priceListIds;
        SiteIds = siteIds;
        IngredientIds = ingredientIds;
    }

    public HashSet<int> PriceListIds { get; }
    public HashSet<int> SiteIds { get; }
    public HashSet<int> IngredientIds { get; }
}
