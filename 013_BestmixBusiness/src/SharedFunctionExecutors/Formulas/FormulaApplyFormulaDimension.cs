/*
 * Applies a formula dimension to the executor's formula entity by deserializing the JSON argument
 * and passing all of its override values and flags, unchanged, to the dimension helper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaApplyFormulaDimension))]
public class FormulaApplyFormulaDimension : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaApplyFormulaDimensionArg>();
        // The helper call is awaited before the OK response is built, so an exception it throws
        // propagates instead of being reported as success.
        await new FormulaDimensionHelper(BusinessServices).ApplyFormulaDimension(Entity,
            arg.OverrideFormulaId,
            arg.OverrideParametersValues,
            arg.OverrideDimensionId,
            arg.ShouldOnlyTakeOverrideDimensionId,
            arg.IgnorePermissionCheckOnDimension);

        return FunctionResponse.Ok();
    }
}
