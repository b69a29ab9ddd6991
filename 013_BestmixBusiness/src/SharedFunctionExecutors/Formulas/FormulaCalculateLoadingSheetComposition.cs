/*
 * Shared function that recalculates the loading sheet composition of the current formula. It
 * passes two optional arguments to FormulaCalculateLoadingSheetCompositionHelper and returns Ok
 * with no payload.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateLoadingSheetComposition))]
public class FormulaCalculateLoadingSheetComposition : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // When the caller sends no Bool, feeding the fraction back to ingredient amounts is off.
        bool feedbackFractionToIngredientAmount = args.Bool ?? false;
        // When the caller sends no Int, 4 composing decimals are used.
        int composingDecimals = args.Int ?? 4;

        FormulaCalculateLoadingSheetCompositionHelper helper = new FormulaCalculateLoadingSheetCompositionHelper(BusinessServices);

        await helper.CalculateLoadingSheetComposition(Entity, feedbackFractionToIngredientAmount, composingDecimals);

        return FunctionResponse.Ok();
    }
}
