/*
 * Runs the FormulaResetPricesToRevert shared function on the current formula. It builds a
 * FormulaCalculatePricesHelper from BusinessServices, hands it the formula to do all the work,
 * then returns an already completed OK response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaResetPricesToRevert", false)]
public class FormulaResetPricesToRevert : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FormulaCalculatePricesHelper calculatePricesHelper = new(BusinessServices);

        calculatePricesHelper.ResetPricesToRevert(Entity);

        return await FunctionResponse.OkTask();
    }
}
