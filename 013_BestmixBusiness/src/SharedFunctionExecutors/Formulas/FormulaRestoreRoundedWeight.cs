/*
 * Restores a formula's rounded weights through the production-properties helper. It then marks the
 * optimization invalid and runs the evaluation and financial equations, which are switched by the
 * two BoolList settings. The response reports whether the evaluation equation ran.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaRestoreRoundedWeight")]
public class FormulaRestoreRoundedWeight : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RequireCondition(!args.BoolList.IsNullOrEmpty(), "List of settings (AutomaticRunEvaluationEquation / AutomaticRunFinancialEqution) cannot be null or empty");

        // Index 0 switches the evaluation equation and index 1 the financial one; a null entry
        // defaults to true.
        var automaticRunEvaluationEquation = args.BoolList[0] ?? true;
        var automaticRunFinancialEquation = args.BoolList[1] ?? true;

        var productionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
        await productionPropertiesHelper.RestoreRoundedWeights();

        var helperFormulaHelper = new FormulaHelper(BusinessServices);
        helperFormulaHelper.SetOptimizationInvalid(Entity);
        await helperFormulaHelper.RunEquations(Entity, automaticRunEvaluationEquation, automaticRunFinancialEquation);
        // The result is true only when an evaluation equation is set and its automatic run was
        // requested.
        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(Entity.EvaluationEquationId.HasValue && automaticRunEvaluationEquation));
    }
}
