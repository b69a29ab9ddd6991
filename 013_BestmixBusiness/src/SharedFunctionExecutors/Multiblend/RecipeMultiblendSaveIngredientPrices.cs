/*
 * Saves the ingredient prices changed during a multiblend session. Execute collects the changed
 * prices from every selected dimension, or from the current dimension only when the multiblend is
 * not multi-dimensional. UpdateVisualPrices then enriches those prices from the cached ingredient
 * list objects. The prices are split by whether a visual price resulted, and both groups go to the
 * API in one call. Only after that call succeeds are the per-dimension change lists and the
 * ingredient-price dirty flag cleared, so a failed save leaves every change in place.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendSaveIngredientPrices")]
    public class RecipeMultiblendSaveIngredientPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.NotNull(args.PassThroughObject,
                           "SharedFunction RecipeMultiblendSaveIngredientPrices requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            // The shared state is brought up to date before any dimension data is read below.
            await sharedState.SyncDataForOptimization();

            var dimensionIdsToCheck = new List<int>();

            // In multi-dimension mode the changes of every selected dimension are saved together;
            // otherwise only the current dimension's changes are saved.
            if (Entity.IsMultiDimension)
            {
                dimensionIdsToCheck.AddRange(Entity.DimensionSelections.Select(x => x.EntityId));
            }
            else
            {
                dimensionIdsToCheck.Add(sharedState.CurrentDimensionId);
            }

            var changedPrices = new List<PriceData>();

            foreach (var dimensionId in dimensionIdsToCheck)
            {
                var changeData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                // Lists from different dimensions are simply concatenated, so an ingredient
                // changed in two dimensions contributes two entries.
                changedPrices.AddRange(changeData.DimensionFormulaRelatedData.ChangedPrices);
            }

            changedPrices = UpdateVisualPrices(changedPrices);

            // The first group holds prices with a VisualPrice value and the second holds those
            // without; both go to the API in the single call below.
            var (ingredientsWithVisualPrices, ingredientsWithoutVisualPrices) = changedPrices.Partition(x => x.VisualPrice.HasValue);

            var response = await ExecuteFunction(ApiFunction.RecipeMultiblendSaveIngredientPrices,
                                  new SetIngredientPricesArg(-1, ingredientsWithVisualPrices, ingredientsWithoutVisualPrices));
            // A failed save returns the API response as is and skips all clearing below, so the
            // same changes can be saved again.
            if (!response.Success)
                return response;

            // Clearing after the save keeps a later save in the same session from storing these
            // prices again.
            foreach (var dimensionId in dimensionIdsToCheck)
            {
                var changeData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                changeData.DimensionFormulaRelatedData.ChangedPrices.Clear(); // Make sure we don't save twice
            }

            // The session-level flag is cleared only after every dimension's list has been
            // emptied.
            sharedState.ChangeManagement.ProjectChanges.ClearDirty(FormulaProjectChanges.IngredientPrices);

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Inner-joins the changed prices with the cached ingredients by id, so a price whose
        /// ingredient the cache does not return is dropped. Each surviving entry becomes a new
        /// PriceData built from the original, with the ingredient's dry matter value and price base
        /// name and HasChanges set, and then UpdateVisualPrice is called on it.
        /// </summary>
        private List<PriceData> UpdateVisualPrices(List<PriceData> changedPrices)
        {
            // The set removes duplicate ids before the cache lookup, so an ingredient listed under
            // two dimensions is requested only once.
            var changedIngredientIds = changedPrices.Select(x => x.IngredientId).ToHashSet();

            var ingredientsById = BusinessServices.ListObjectCache
                                                  .Get<ListIngredient>(changedIngredientIds);

            changedPrices = changedPrices.Join(ingredientsById,
                                               x => x.IngredientId,
                                               y => y.Id,
                                               (x, y) => new PriceData(x)
                                               {
                                                   DryMatterValue = y.DryMatterValue,
                                                   PriceBaseName = y.PriceBaseName,
                                                   HasChanges = true
                                               }).ToList();

            changedPrices.ForEach(x => x.UpdateVisualPrice());

            return changedPrices;
        }
    }
}
