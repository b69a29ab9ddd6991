/*
 * Resets the product analysis in the compare-with-production data of the shared state's current
 * dimension. The client-side shared state is synchronised first, and the dimension data is then
 * looked up asynchronously.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendResetProductCompareAnalysis")]
	public class RecipeMultiblendResetProductCompareAnalysis : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendResetProductCompareAnalysis requires RecipeMultiblendSharedState");
			var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
			await sharedState.SyncDataForOptimization();
			// Only the current dimension is affected, and the other dimensions' compare data is
			// left as it is.
			var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
			// This runs only after both awaited steps, so the reset applies to the freshly synced
			// dimension data.
			dimensionData.CompareWithProduction.ResetProductAnalysis();
			return FunctionResponse.Ok();
		}
	}
}
