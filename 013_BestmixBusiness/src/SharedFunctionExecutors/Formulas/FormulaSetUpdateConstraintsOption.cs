/*
 * Stores the argument's string as the recipe's update-constraints option name and returns Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("FormulaSetUpdateConstraintsOption", false)]
public class FormulaSetUpdateConstraintsOption : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.RecipeBase>
{
	public async override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// Awaiting a completed task only satisfies the async signature.
		await Task.CompletedTask;
		Entity.UpdateConstraintsOptionName = args.String;
		return FunctionResponse.Ok();
	}
}
