using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Answers whether the licence of the signed-in user carries the price feature. The formula screens
/// ask it before building their allowed lists and, when it is false, remove every price permission.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.HasShowPriceFeature))]
public class HasShowPriceFeature : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        return Task.FromResult(FunctionResponse.Ok().WithBool(Permissions.HasFeature(BestmixFeature.Price)));
    }
}
