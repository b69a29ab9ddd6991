/*
 * Refreshes the formula's related data through FormulaHelper and always returns Ok. The helper
 * gets the entity and three flags, and the response does not depend on its outcome.
 */
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(Domain.SharedFunctions.SharedFunction.FormulaUpdateRelatedData))]
public class FormulaUpdateRelatedData : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var formulaHelper = new FormulaHelper(BusinessServices);

        await formulaHelper.RefreshFormulaRelatedData(Entity, true, true, false);

        return FunctionResponse.Ok();
    }
}
