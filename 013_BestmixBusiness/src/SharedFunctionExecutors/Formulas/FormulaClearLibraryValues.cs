/*
 * Removes every library value from the formula held in Entity and returns a plain Ok, ignoring the
 * argument it receives.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(ApiFunction.FormulaClearLibraryValues))]
public class FormulaClearLibraryValues: BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Entity.LibraryValues.Clear();

        return FunctionResponse.OkTask();
    }
}
