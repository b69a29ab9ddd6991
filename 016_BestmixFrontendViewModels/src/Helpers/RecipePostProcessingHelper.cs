/*
 * Finds which of the given recipes contain a sub-recipe that may not be post-processed. One
 * batched API call fetches the composition of every recipe, and each recipe keeps only the
 * components that are recipes with a nonzero ingoing weight. That map is inverted into sub-recipe
 * to parent recipes, the sub-recipes are read from the client's list object cache, and those
 * rejected by StatusSettingsHelper.CanExecutePostProcessing are picked out. Their parents are
 * returned once each, as the caller's own ListRecipe objects.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class RecipePostProcessingHelper
{
    /// <summary>
    /// Ingoing weights whose absolute value is at or below this count as zero, so a leftover such
    /// as 1e-9 does not mark a sub-recipe as used.
    /// </summary>
    private const double _tol = 1e-6;

    /// <summary>
    /// ToDictionary below throws if the input holds the same recipe id twice, and the final lookup
    /// expects every recipe id that comes back to be one of the inputs.
    /// </summary>
    public static async Task<List<ListRecipe>> GetRecipesForWhichSubRecipesPostProcessingIsNotAllowed(INorrorelApiClient apiClient, IEnumerable<ListRecipe> otherSiteSameRecipes, int? dimensionId)
    {
        // Map recipeId to listRecipe
        var otherSiteSameRecipeByRecipeId = otherSiteSameRecipes.ToDictionary(recipe => recipe.Id);
        
        // Fetch composition for all recipes
        var arguments = new List<GetRecipeCompositionArg>();

        otherSiteSameRecipes.ForEach(recipe =>
        {
            var argument = new GetRecipeCompositionArg(recipe.Id, recipe.CustomerId, dimensionId);
            arguments.Add(argument);
        });

        // All arguments go in a single call, and the response JSON maps each recipe id to its
        // composition rows.
        var functionResponseDictionary = (await apiClient.ExecuteFunction(ApiFunction.GetRecipesComposition, new Recipe(), new FunctionArgument().WithJsonObject(arguments)))
                                        .Result.Json.FromJson<Dictionary<int, List<RecipeOverviewCompositionDto>>>();

        // Map recipeId to set of subRecipeIds (material type recipe with a nonzero ingoing weight)
        var subRecipeIdsByRecipeId = functionResponseDictionary.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Where(compositionDto => compositionDto.MaterialType == BestmixDomainType.Recipe.Name &&
                                                    compositionDto.IngoingWeight.HasValue &&
                                                    Math.Abs(compositionDto.IngoingWeight.Value) > _tol)
                            .Select(compositionDto => compositionDto.MaterialId).ToHashSet());

        // Map subRecipeId to recipeIds
        var recipeIdsBySubRecipeId = subRecipeIdsByRecipeId
                                     .SelectMany(kvp => kvp.Value.Select(id => new { Id = id, kvp.Key }))
                                     .GroupBy(x => x.Id)
                                     .ToDictionary(
                                         g => g.Key,
                                         g => g.Select(x => x.Key).ToList()
                                     );

        // Get all subRecipes without active product -> retrieve from list object cache
        var subRecipeIdsWithoutActiveProduct = apiClient.ListObjectCache.Get<ListRecipe>(recipeIdsBySubRecipeId.Keys)
                                               .Where(subRecipe => !StatusSettingsHelper.CanExecutePostProcessing(subRecipe))
                                               .Select(subRecipe => subRecipe.Id)
                                               .ToList();


        // Example: recipes 10 and 11 both use sub-recipes 5 and 7, and both are blocked. The
        // sub-recipe map gives [10,11] twice, the HashSet reduces this to {10,11}, and each id is
        // mapped back to its input ListRecipe.
        if (subRecipeIdsWithoutActiveProduct.Count > 0)
        {
            return subRecipeIdsWithoutActiveProduct.SelectMany(subRecipeId => recipeIdsBySubRecipeId[subRecipeId])
                                                   .ToHashSet()
                                                   .Select(recipeId => otherSiteSameRecipeByRecipeId[recipeId])
                                                   .ToList();
        }

        // An empty list, not null, means no recipe is blocked.
        return new List<ListRecipe>();
    }
}
