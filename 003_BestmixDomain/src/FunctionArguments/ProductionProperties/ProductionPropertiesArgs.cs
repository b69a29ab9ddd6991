/*
 * Arguments for reading and resetting ingredient production properties per site, and for setting
 * which sites recipes are available at. Each is a CustomFunctionArgument holding id lists and
 * flags, all with public setters. The two recipe arguments also have parameterless constructors,
 * so they can be created empty and filled property by property.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.ProductionProperties;

public class GetIngredientProductionPropertiesArg : CustomFunctionArgument
{
    public GetIngredientProductionPropertiesArg(List<Int32> ingredientIds, List<Int32> siteIds)
    {
        this.IngredientIds = ingredientIds;
        this.SiteIds = siteIds;
    }

    public List<Int32> IngredientIds { get; set; }
    public List<Int32> SiteIds { get; set; }
}


public class ResetIngredientProductionPropertiesArg : CustomFunctionArgument
{
    /// <summary>
    /// The properties to reset are named as strings. No list here is checked for null or emptiness.
    /// </summary>
    public ResetIngredientProductionPropertiesArg(List<Int32> ingredientIds, List<Int32> siteIds,
        List<String> propertiesToReset)
    {
        this.IngredientIds = ingredientIds;
        this.SiteIds = siteIds;
        this.PropertiesToReset = propertiesToReset;
    }

    public List<Int32> IngredientIds { get; set; }
    public List<Int32> SiteIds { get; set; }
    public List<String> PropertiesToReset { get; set; }
}


public class ResetProvidedIngredientProductionPropertiesArg : CustomFunctionArgument
{
    /// <summary>
    /// Production-property records are addressed directly by their own ids instead of by ingredient
    /// and site.
    /// </summary>
    public ResetProvidedIngredientProductionPropertiesArg(List<Int32> ingredientProductionPropertiesIds,
        List<string> propertiesToReset)
    {
        this.IngredientProductionPropertiesIds = ingredientProductionPropertiesIds;
        this.PropertiesToReset = propertiesToReset;
    }

    public List<Int32> IngredientProductionPropertiesIds { get; set; }
    public List<String> PropertiesToReset { get; set; }
}


public class SetRecipesAvailableForSitesArg : CustomFunctionArgument
{
    /// <summary>
    /// The parameterless constructor leaves RecipeIds and SiteIds null until they are assigned.
    /// </summary>
    public SetRecipesAvailableForSitesArg()
    {

    }
    public SetRecipesAvailableForSitesArg(List<int> recipeIds, List<int> siteIds)
    {
        RecipeIds = recipeIds;
        SiteIds = siteIds;
    }

    public List<int> RecipeIds { get; set; }
    public List<int> SiteIds { get; set; }
}

public class SetRecipesDefaultSiteAvailabilityArg : CustomFunctionArgument
{
    public SetRecipesDefaultSiteAvailabilityArg()
    {

    }
    /// <summary>
    /// This single-recipe overload wraps recipeId in a new one-element list and always sets
    /// SetRecipesSiteAvailability to true, so this path always carries a RecipeSiteId.
    /// </summary>
    public SetRecipesDefaultSiteAvailabilityArg(int recipeId, int recipeSiteId, bool setDefaultAvailability)
    {
        RecipeIds = new List<int>() { recipeId };
        RecipeSiteId = recipeSiteId;
        SetDefaultAvailability = setDefaultAvailability;
        SetRecipesSiteAvailability = true;
    }

    /// <summary>
    /// This list overload forces SetDefaultAvailability to true, while RecipeSiteId stays null and
    /// SetRecipesSiteAvailability stays false. For example, passing the list 3, 5 yields RecipeIds
    /// [3, 5] with SetDefaultAvailability true.
    /// </summary>
    public SetRecipesDefaultSiteAvailabilityArg(List<int> recipeIds)
    {
        RecipeIds = recipeIds;
        SetDefaultAvailability = true;
    }

    public List<int> RecipeIds { get; set; }

    public int? RecipeSiteId { get; set; }

    public bool SetDefaultAvailability { get; set; }

    public bool SetRecipesSiteAvailability { get; set; }
}
