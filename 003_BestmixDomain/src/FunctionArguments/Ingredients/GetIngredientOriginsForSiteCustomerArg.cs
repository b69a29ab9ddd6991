/*
 * Carries the ingredient–customer and ingredient–site id pairs whose ingredient origins are to be
 * looked up, with Item1 the ingredient in each pair.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class GetIngredientOriginsForSiteCustomerArg : CustomFunctionArgument
{
    /// <summary>
    /// Leaves both lists null until they are assigned, for example by deserialization.
    /// </summary>
    public GetIngredientOriginsForSiteCustomerArg()
    {
        
    }

    public GetIngredientOriginsForSiteCustomerArg(List<System.Tuple<int, int>> ingredientWithCustomerIds, 
            List<System.Tuple<int, int>> ingredientWithSiteIds)
    {
        // Both lists are kept by reference, so later changes the caller makes to them show
        // through.
        IngredientWithCustomerIds = ingredientWithCustomerIds;
        IngredientWithSiteIds = ingredientWithSiteIds;
    }
    
    /// <summary>
    /// keys: Item1 = Ingredient, Item2 = Customer
    /// </summary>
    public List<System.Tuple<int, int>> IngredientWithCustomerIds { get; set; }
    
    /// <summary>
    /// keys: Item1 = Ingredient, Item2 = Site
    /// </summary>
    public List<System.Tuple<int, int>> IngredientWithSiteIds { get; set; }
}
