/*
 * Clears the previous-solution data held in the client-side RecipeMultiblendSharedState. The
 * recipe entity itself is left unchanged. The same client-context and pass-through checks as the
 * other shared-state functions apply.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunction(nameof(RecipeMultiblendRemovePreviousSolution))]
public class RecipeMultiblendRemovePreviousSolution : BestmixSharedFunctionExecutor<RecipeMultiblend>
{ 
	public override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// PassThroughObject is not serialized, so on the server the shared state would be missing;
		// this check stops the call first.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendRemovePreviousSolution requires RecipeMultiblendSharedState");

		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

		sharedState.PreviousSolutionData.Clear();
		
		return FunctionResponse.OkTask();
	}
}
