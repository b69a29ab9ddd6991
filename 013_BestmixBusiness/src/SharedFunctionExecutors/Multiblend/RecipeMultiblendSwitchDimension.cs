/*
 * Returns the dimension list entry and ingredient pricelist of the shared state's current
 * dimension, after syncing the shared data for optimization. A current dimension id of -1 skips
 * all of this and returns a result with both values null.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSwitchDimension))]
public class RecipeMultiblendSwitchDimension : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSwitchDimension requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        ListDimension dimension = null;
        ListIngredientPricelist ingredientPricelist = null;
        var dimensionId = sharedState.CurrentDimensionId;
        if (dimensionId != -1)
        {
            // The sync runs first, so the dimension data read next is taken after it.
            await sharedState.SyncDataForOptimization();
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            dimension = BusinessServices.ListObjectCache.Get<ListDimension>(dimensionId);
            // A pricelist id of 0 means no pricelist is looked up, and the result carries null for
            // it.
            ingredientPricelist = dimensionData.IngredientPricelistId != 0 ? BusinessServices.ListObjectCache.Get<ListIngredientPricelist>(dimensionData.IngredientPricelistId) : null;
        }
        return FunctionResponse.Ok(new RecipeMultiblendSwitchDimensionResult(dimension, ingredientPricelist));
    }
}
