/*
 * Works out which ingredients a source ingredient can push framework data to, for use in a wizard.
 * Candidate ids come from two places: the source ingredient's own stored framework ingredient ids
 * and the ids returned by a server-side query run with the framework's filter. The combined ids
 * are matched against cached list ingredients and filtered by permission before becoming rows. The
 * helper holds the view model it was built with and uses it for the function call, the cache and
 * permission checks.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public class IngredientPushPullFrameworkWizardHelper
    {
        private readonly ViewModelBase _viewModel;

        public IngredientPushPullFrameworkWizardHelper(ViewModelBase viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Example: stored ids [3, 5] and query ids [5, 7] give candidates 3, 5 and 7. Any id the
        /// cache does not contain is dropped, and so is the source ingredient itself.
        /// </summary>
        public async Task<List<PushFrameworkIngredientRow>> GetIngredientsForIngredientPush(Ingredient sourceIngredient,
            PushPullFramework framework)
        {
            List<PushFrameworkIngredientRow> resultRows = [];

            var targetIngredientIds = sourceIngredient.PushPullFrameworkIngredients.EntityIds.ToList();
            
            // The cast requires the framework's filter to be an IngredientPushPullFilter; any
            // other filter type throws InvalidCastException here.
            var filter = (IngredientPushPullFrameworkFilter)framework.Filter!;

            var result = await _viewModel.ExecuteFunction(ApiFunction.ExecuteIngredientPushFrameworkQuery, framework,
                new ExecuteIngredientPushFrameworkQueryArgs(filter,
                    sourceIngredient.Id));

            // When the query returns no JSON, only the ingredient's stored ids are used and no
            // de-duplication is needed.
            if (result.Result.Json != null)
            {
                var advancedSelectedIngredientIds = result.Result.Json.FromJson<List<int>>();
                targetIngredientIds.AddRange(advancedSelectedIngredientIds);

                // Distinct keeps each id once so that an ingredient found by both sources yields a
                // single row.
                targetIngredientIds = targetIngredientIds.Distinct().ToList();
            }
            
            // Blocks on the cache task with Result rather than awaiting it, then keeps only list
            // ingredients whose Id is among the candidates.
            var ingredients = _viewModel.ApiClient.ListObjectCache.GetList<ListIngredient>().Result
                .Where(x => targetIngredientIds.Contains(x.Id)).ToList();
            
            foreach (var ingredient in ingredients)
            {
                if (PushIsAllowed(sourceIngredient, ingredient))
                {
                    resultRows.Add(new PushFrameworkIngredientRow(ingredient.Id, true, framework.Id,
                        sourceIngredient.Id));
                }
            }

            return resultRows;
        }
        
        /// <summary>
        /// A target is accepted only if the current user may update it and it is not the source
        /// ingredient.
        /// </summary>
        private bool PushIsAllowed(Ingredient sourceIngredient, ListIngredient targetIngredient)
        {
            if (!_viewModel.Permissions.HasDataPermission(targetIngredient, EntityPermission.Update))
                return false;

            if (sourceIngredient.Id == targetIngredient.Id)
                return false;

            return true;
        }
    }
}
