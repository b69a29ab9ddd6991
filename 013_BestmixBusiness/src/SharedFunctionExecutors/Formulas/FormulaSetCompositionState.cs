/*
 * Runs the generic SetCompositionState shared function, then marks the formula's optimization
 * invalid and returns the generic function's response.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Attributes;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

[ExecutesSharedFunction("FormulaSetCompositionState")]
public class FormulaSetCompositionState : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FunctionResponse result = await this.ExecuteSharedFunction(SharedFunction.SetCompositionState, args);

        FormulaHelper helper = new(this.BusinessServices);
        // Done even when the generic function reports a failure.
        helper.SetOptimizationInvalid(this.Entity);

        return result;
    }
}
