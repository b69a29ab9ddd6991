/*
 * Stores the loading sheet batch weight, converted from the user's unit system to base units, and
 * then recalculates the loading sheet composition weights so they reflect the new batch weight.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaSetLoadingSheetBatchWeight))]
public class FormulaSetLoadingSheetBatchWeight : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var unitConverterComposition = await Calculation.UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // The entity keeps base units, so the typed number is converted before it is stored.
        Entity.LoadingSheetBatchWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(args.Double);

        var formulaCalculateLoadingSheetCompositionWeightsHelper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);
        await formulaCalculateLoadingSheetCompositionWeightsHelper.CalculateLoadingSheetCompositionWeights(Entity);

        return FunctionResponse.Ok();
    }
}
