/*
 * Recalculates a formula's analyses and prices through FormulaHelper. The JSON argument decides
 * whether the evaluation and financial equations run automatically and whether the active product
 * is refreshed. A failed result turns into a failure response that carries its reason.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateAnalysisAndPrices))]
public class FormulaCalculateAnalysisAndPrices : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaCalculateAnalysisAndPricesArg>();
        var automaticRunEvaluationEquation = arg.AutomaticRunEvaluationEquation;
        var automaticRunFinancialEquation = arg.AutomaticRunFinancialEquation;
        var refreshActiveProduct = arg.RefreshActiveProduct;

        var helper = new FormulaHelper(BusinessServices);

        var executionResult =
            await helper.CalculateAnalysisAndPrices(Entity, automaticRunEvaluationEquation,
                automaticRunFinancialEquation, refreshActiveProduct);
        if (executionResult.IsFailed)
        {
            return FunctionResponse.Fail(executionResult.FailureReason);
        }

        // The payload is true only when the formula has an evaluation equation and its automatic
        // run was requested; an equation with the flag off yields false.
        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(Entity.EvaluationEquationId.HasValue &&
                                                                     automaticRunEvaluationEquation));
    }
}
