/*
 * Shared function that recalculates the loading sheet composition weights of the current formula.
 * It builds FormulaCalculateLoadingSheetCompositionWeightsHelper with the business services,
 * ignores the function argument and returns Ok without payload once the helper completes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateLoadingSheetCompositionWeights))]
public class FormulaCalculateLoadingSheetCompositionWeights : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FormulaCalculateLoadingSheetCompositionWeightsHelper helper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);

        await helper.CalculateLoadingSheetCompositionWeights(Entity);

        return FunctionResponse.Ok();
    }
}
