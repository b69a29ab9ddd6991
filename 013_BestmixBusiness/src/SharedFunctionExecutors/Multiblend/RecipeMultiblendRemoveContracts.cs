/*
 * Removes the contract material constraints whose Id appears in the argument's ContractIds. Ids
 * with no match are ignored, and an empty list removes nothing.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendRemoveContracts))]
public sealed class RecipeMultiblendRemoveContracts : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		var removeContractsArg = args.Json.FromJson<RecipeMultiblendRemoveContractsArg>();
		Ensure.That(removeContractsArg != null, $"SharedFunction RecipeMultiblendRemoveContracts requires RecipeMultiblendRemoveContractsArg");

		// The matches are copied to a list first, so RemoveRange does not change the collection
		// while it is still being enumerated.
		var toRemove = Entity.ContractMaterialConstraints.Where(x => removeContractsArg.ContractIds.Contains(x.Id)).ToList();
		Entity.ContractMaterialConstraints.RemoveRange(toRemove);

		return FunctionResponse.Ok();
	}
}
