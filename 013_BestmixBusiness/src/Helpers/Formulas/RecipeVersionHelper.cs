/*
 * Static checks on which versions of recipes are included in a composition, plus two wrappers that
 * fetch version ids through API functions. Versions are compared by grouping recipes on
 * FormulaMasterGuid, which must be non-null for every grouped recipe or .Value throws.
 * Concentrates are left out when grouping Recipe objects but not when grouping ListRecipe objects.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public static class RecipeVersionHelper
    {
        /// <summary>
        /// Returns true when any loaded recipe shares a master guid with a non-concentrate included
        /// sub recipe but has a version not among the included ones. For example, included versions
        /// 1 and 2 of master G and a loaded recipe of G at version 3 give true, and an empty recipe
        /// list gives false.
        /// </summary>
        public static bool CheckCompositionForOtherVersions(IEnumerable<Recipe> includedSubRecipes, IEnumerable<int> recipeIds, ISharedBusinessServices services)
        {
            services.ListObjectCache.CacheListObjects<ListRecipe>(recipeIds);
            var recipes = services.ListObjectCache.Get<ListRecipe>(recipeIds);

            var includedMasterRecipesWithVersions = includedSubRecipes.Where(x=> x.IsConcentrate==false).GroupBy(x => x.FormulaMasterGuid.Value).ToDictionary(g => g.Key, g => g.Select(r => r.Version));
            var result = false;
            foreach (var recipe in recipes)
            {
                result = includedMasterRecipesWithVersions
                    .Any(x => recipe.FormulaMasterGuid != null
                              && x.Key == recipe.FormulaMasterGuid.Value
                              && !x.Value.Contains(recipe.Version));
                // Stops at the first conflicting recipe so that true is kept; without the break a
                // later recipe would overwrite it.
                if (result)
                    break;
            }
            return result;
        }
        public static bool HasMultipleVersionsOfSameRecipe(IEnumerable<Recipe> includedSubRecipes)
        {
            var groupedSubRecipes = includedSubRecipes.Where(x => x.IsConcentrate == false).GroupBy(x => x.FormulaMasterGuid.Value).ToDictionary(g => g.Key, g => g.Select(r => r.Version));
            return HasMultipleVersionsOfSameRecipe(groupedSubRecipes);
        }

        public static bool HasMultipleVersionsOfSameRecipe(IEnumerable<ListRecipe> includedSubRecipes)
        {
            var groupedSubRecipes = includedSubRecipes.GroupBy(x => x.FormulaMasterGuid.Value).ToDictionary(g => g.Key, g => g.Select(r => r.Version));
            return HasMultipleVersionsOfSameRecipe(groupedSubRecipes);
        }

        private static bool HasMultipleVersionsOfSameRecipe(Dictionary<System.Guid, IEnumerable<int>> formulaMasterGuidsWithVersions)
        {
            // A master guid with versions 2 and 2 counts as one version, while 2 and 3 count as
            // multiple.
            return formulaMasterGuidsWithVersions.Any(x => x.Value.Distinct().Count() > 1);
        }

        public static async Task<List<int>> GetRecipeVersionIds(int mainRecipeId, ISharedBusinessServices services)
        {
            // The id travels in the function argument rather than in the new Recipe, and the
            // response result is converted to a list of ints.
            return (await services.ExecuteFunction(ApiFunction.RecipeGetVersionIds, new Recipe(),
                new FunctionArgument().WithInt(mainRecipeId))).ResultTo<List<int>>();
        }

        public static async Task<Dictionary<int, int>> GetLastRecipeVersionIdByRecipeId(List<int> recipeIds, ISharedBusinessServices services)
        {
            return (await services.ExecuteFunction(ApiFunction.GetLastRecipeVersionIdByRecipeId, new Recipe(),
                new FunctionArgument().WithIntList(recipeIds))).ResultTo<Dictionary<int, int>>();
        }
    }
}
