/*
 * Recomputes a formula's consolidated composition reference values through a helper and returns Ok
 * with no payload.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("FormulaSyncConsolidatedCompositionReference", false)]
public class FormulaSyncConsolidatedCompositionReference : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
	public async override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The helper is created per call, so nothing carries over between executions.
		var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
		await formulaCalculateCompositionAmountsHelper.SetConsolidatedCompositionReferenceValues(Entity);
		return FunctionResponse.Ok();
	}
}
