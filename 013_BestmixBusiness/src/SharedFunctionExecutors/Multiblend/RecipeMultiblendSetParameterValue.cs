/*
 * Writes overview parameter values for the recipes of the current dimension only; no other
 * dimension is updated here. It builds the parameter helper over the current dimension's data,
 * syncs the shared state, and then applies every recipe-and-value pair from the argument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetParameterValue))]
public class RecipeMultiblendSetParameterValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetParameterValue requires RecipeMultiblendSharedState");
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
		var formulaDataSetParameterValueArg = args.Json.FromJson<FormulaDataSetParameterValueArg>();
		Ensure.That(formulaDataSetParameterValueArg is not null, "SharedFunction RecipeMultiblendSetParameterValue requires FormulaDataSetParameterValueArg");

		var currentDimensionId = sharedState.CurrentDimensionId;
		var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

		var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
		var helper = new RecipeMultiblendOverviewParametersHelper(currentDimensionData, parameterValueHelper);

		// The sync runs after the helper has been built over currentDimensionData and before any
		// value is written.
		await sharedState.SyncDataForOptimization();

		helper.SetOverviewParameter(formulaDataSetParameterValueArg.RecipeIdsAndParameterValues);

		// Returns Ok(true) rather than a plain Ok.
		return FunctionResponse.Ok(true);
	}
}
