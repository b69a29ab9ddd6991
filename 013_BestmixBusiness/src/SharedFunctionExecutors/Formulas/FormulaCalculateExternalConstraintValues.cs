/*
 * Shared function that runs the external constraint value calculation on the current formula
 * through FormulaCalculateExternalConstraintValuesHelper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateExternalConstraintValues))]
public class FormulaCalculateExternalConstraintValues : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FormulaCalculateExternalConstraintValuesHelper helper = new FormulaCalculateExternalConstraintValuesHelper(BusinessServices);

        // The current formula is passed as both arguments. The response is Ok with no payload once
        // the helper's task completes.
        await helper.Calculate(Entity, Entity);

        return FunctionResponse.Ok();
    }
}
