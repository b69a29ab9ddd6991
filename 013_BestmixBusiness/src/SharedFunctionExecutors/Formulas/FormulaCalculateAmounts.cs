/*
 * Recalculates only the composition amounts of a formula through the amounts helper, built around
 * a fresh FormulaHelper, and returns OK with no payload; no rounding, analysis or pricing step
 * runs.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateAmounts))]
public class FormulaCalculateAmounts : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var formulaHelper = new FormulaHelper(BusinessServices);
        var formulaCalculateCompositionAmountsHelper =
            new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

        await formulaCalculateCompositionAmountsHelper.CalculateAmounts(Entity);

        return FunctionResponse.Ok();
    }
}
