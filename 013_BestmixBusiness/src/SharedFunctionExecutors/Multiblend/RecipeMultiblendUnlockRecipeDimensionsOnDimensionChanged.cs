/*
 * Runs on the client when a dimension changes. It takes the shared multiblend state from the
 * pass-through object and syncs it. It then loads the data of the current dimension and hands that
 * data, the lock mode and the state to a helper that tries to unlock recipe dimensions.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged))]
    public class RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The pass-through object exists only in the client process, so the call is refused in
            // any other context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            // The sync runs before CurrentDimensionId and its data are read, so the unlock helper
            // works on synced optimization data.
            await sharedState.SyncDataForOptimization();

            var dimensionId = sharedState.CurrentDimensionId;
            var data = await sharedState.Dimensions.GetDimensionData(dimensionId);

            // The lock mode comes from the shared state, so the helper decides what to unlock
            // using the mode the client currently holds.
            await Helpers.Multiblend.RecipeMultiblendDataHelper.TryToUnlockRecipeDimensions(sharedState.MultiblendLockMode, data, sharedState, BusinessServices);

            return FunctionResponse.Ok();
        }
    }
}
