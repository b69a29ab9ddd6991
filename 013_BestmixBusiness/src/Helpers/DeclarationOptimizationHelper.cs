/*
 * Fills caller-owned lookup dictionaries with declaration sets, their ingredients and categories,
 * and layout components, fetching only entries not already present. The method collects the
 * declaration set ids and layout component ids missing from the dictionaries and fetches them in
 * one shared business function call. It then writes the returned items back into those same
 * dictionaries, so a caller that reuses them across calls builds up a cache and avoids repeat
 * requests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.Helpers
{
    internal class DeclarationOptimizationHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;

        public DeclarationOptimizationHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        internal async Task UpdateDeclarationData(List<ListIngredientsSettingValue> listIngredientsSettingValuesForOptimization, Dictionary<int, Dictionary<int, DeclarationIngredient>> declarationIngredientsByIdByDeclarationSetId, Dictionary<int, Dictionary<int, DeclarationCategory>> declarationCategoriesByIdByDeclarationSetId, Dictionary<int, DeclarationSet> declarationSetsById, Dictionary<int, LayoutComponent> layoutComponentsById)
        {
            // A null or empty list leaves every dictionary unchanged.
            if (listIngredientsSettingValuesForOptimization != null && listIngredientsSettingValuesForOptimization.Any())
            {
                // Ids are not deduplicated; a repeated id is simply assigned again below with the
                // same value.
                List<int> declarationSetIds = listIngredientsSettingValuesForOptimization.Where(x => !declarationIngredientsByIdByDeclarationSetId.ContainsKey(x.DeclarationSetId)).Select(x => x.DeclarationSetId).ToList();
                List<int> layoutComponentIds = listIngredientsSettingValuesForOptimization.SelectMany(x => x.Collection).Where(x => !layoutComponentsById.ContainsKey(x.LayoutComponentId)).Select(x => x.LayoutComponentId).ToList();

                // When every id is already cached, no function call is made.
                if (declarationSetIds.Any() || layoutComponentIds.Any())
                {
                    RecipeGetDeclarationDataForOptimizeArg arg = new RecipeGetDeclarationDataForOptimizeArg(declarationSetIds, layoutComponentIds);
                    // The function's JSON result is deserialized into the typed result before use.
                    RecipeGetDeclarationDataForOptimizeResult result = (await _businessServices.ExecuteFunction(ApiFunction.RecipeGetDeclarationDataForOptimize, new Domain.DomainObjects.Formulas.Recipe(), arg, null)).Result.Json.FromJson<RecipeGetDeclarationDataForOptimizeResult>();

                    Dictionary<int, LayoutComponent> layoutComponentsByIdResult = result.LayoutComponents.ToDictionary(x => x.Id);

                    foreach (int id in layoutComponentIds)
                    {
                        // Entries are keyed by the requested ids, so the next call finds them
                        // present and does not request them again.
                        layoutComponentsById[id] = layoutComponentsByIdResult.GetValueForKey(id);
                    }

                    Dictionary<int, DeclarationSet> declarationSetsByIdResult = result.DeclarationSets.ToDictionary(x => x.Id);
                    foreach (int declarationSetId in declarationSetIds)
                    {
                        // Items are grouped by their declaration set, so a set with no ingredients
                        // still gets an empty dictionary and counts as loaded; for example, set 5
                        // with ingredients 1 and 2 becomes {1, 2}.
                        declarationIngredientsByIdByDeclarationSetId[declarationSetId] = result.DeclarationIngredients.Where(x => x.DeclarationSetId == declarationSetId).ToDictionary(y => y.Id);
                        declarationCategoriesByIdByDeclarationSetId[declarationSetId] = result.DeclarationCategories.Where(x => x.DeclarationSetId == declarationSetId).ToDictionary(y => y.Id);
                        declarationSetsById[declarationSetId] = declarationSetsByIdResult.GetValueForKey(declarationSetId);
                    }
                }
            }
        }
    }
}
