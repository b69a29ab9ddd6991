/*
 * Resets the formula's parameter values: args.Bool true removes every entry, while false or null
 * keeps the entries and only sets each ReferenceValue to null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(ApiFunction.FormulaClearInputResultParameters))]
public class FormulaClearInputResultParameters: BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {

        // GetValueOrDefault turns a missing flag into false, so the milder reset is the default.
        if (args.Bool.GetValueOrDefault())
        {
            Entity.ParameterValues.Clear();
        }
        else
        {
            foreach (var parameterValue in Entity.ParameterValues)
            {
                parameterValue.ReferenceValue = null;
            }
        }

        return FunctionResponse.OkTask();
    }
}
