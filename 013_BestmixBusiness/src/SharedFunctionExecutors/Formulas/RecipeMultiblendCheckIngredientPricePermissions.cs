/*
 * Checks a multiblend recipe's price changes against ingredient price permissions and returns the
 * ids of refused ingredients. The caller must pass a RecipeMultiblendSharedState as the
 * pass-through object. It is synced first, and then the data for its current dimension is loaded.
 * That dimension's changed prices and price list id feed IngredientPricePermissions, which is
 * asked for refused ingredients at the base, customer and site levels. The response is OK with no
 * payload when nothing changed or nothing is refused, and OK with the list of ids otherwise.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("RecipeMultiblendCheckIngredientPricePermissions")]
public class RecipeMultiblendCheckIngredientPricePermissions : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A null pass-through object is rejected here; an object of another type still throws
        // InvalidCastException at the cast below.
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendCheckIngredientPricePermissions requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        // Sync is awaited before GetDimensionData, so the current dimension is read only after the
        // shared state has been synced.
        await sharedState.SyncDataForOptimization();
        var currentDimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

        var changedPrices = currentDimensionData.DimensionFormulaRelatedData.ChangedPrices.ToHashSet();
        if(!changedPrices.Any())
        {
            return FunctionResponse.Ok();
        }

        var ingredientPricePermissions = new IngredientPricePermissions(BusinessServices, changedPrices, currentDimensionData.IngredientPricelistId);

        var notAllowedIngredientIds = new HashSet<int>();
        // The base, customer and site results are merged into one set, so each refused ingredient
        // id appears once.
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromBase());
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromCustomers());
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromSites());

        if (!notAllowedIngredientIds.Any())
        {
            return FunctionResponse.Ok();
        }

        return FunctionResponse.Ok(new List<int>(notAllowedIngredientIds));
    }
}
