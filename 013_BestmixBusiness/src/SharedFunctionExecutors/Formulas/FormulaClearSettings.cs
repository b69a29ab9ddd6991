/*
 * Clears the formula's settings by handing Entity to FormulaSelectiveCopyHelper.ClearSettings,
 * then returns a plain Ok response. The argument is not read, and the helper is created anew for
 * each call.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(ApiFunction.FormulaClearSettings))]
public class FormulaClearSettings : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var selectiveCopyHelper = new FormulaSelectiveCopyHelper();
        selectiveCopyHelper.ClearSettings(Entity);

        return FunctionResponse.OkTask();
    }
}
