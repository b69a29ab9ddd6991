/*
 * Clears the per-dimension material data in the shared multiblend materials cache, after first
 * synchronising the client-side shared state with SyncDataForOptimization.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendResetMaterialsForDimensions")]
	public class RecipeMultiblendResetMaterialsForDimensions : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// The shared state is passed as a live object rather than serialized, so this executor
			// may only run in a client context.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendResetMaterialsForDimensions requires RecipeMultiblendSharedState");
			var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
			// The sync is awaited before the reset, so the reset works on the cache as it stands
			// after synchronisation.
			await sharedState.SyncDataForOptimization();
			sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.ResetMaterialsForDimensions();
			return FunctionResponse.Ok();
		}
	}
}
