/*
 * Sets a formula's evaporation through FormulaEvaporationHelper and then cleans up its evaporation
 * constraints. When a calculation is requested and a formula cache exists, the formula is
 * recalculated and the automatic equations are run. The response reports whether the evaluation
 * equation ran.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetEvaporation")]
    public class FormulaSetEvaporation : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<FormulaSetEvaporationArg>();
            var evaporation = arg.Evaporation;
            // Automatic equations are requested only when a formula cache exists, so without a
            // cache they stay off even if the argument asks for them.
            var automaticRunEvaluationEquation = arg.AutomaticRunEvaluationEquation && Entity.FormulaRelatedData.FormulaCache != null;
            var automaticRunFinancialEquation = arg.AutomaticRunFinancialEquation && Entity.FormulaRelatedData.FormulaCache != null;
            var formulaEvaporationHelper = new FormulaEvaporationHelper(BusinessServices);

            Entity.IngredientsCache = null;
            await formulaEvaporationHelper.SetEvaporation(Entity, evaporation, default, arg.Calculate, arg.SetEntityEvaporation);

            var formulaHelper = new FormulaHelper(BusinessServices);
            new SharedFormulaHelper(ApplicationSettings).CleanupEvaporationConstraints(Entity, true);

            var equationWasExecuted = false;
            if (arg.Calculate)
            {
                // Without a formula cache the calculation is skipped and equationWasExecuted stays
                // false.
                if (Entity.FormulaRelatedData?.FormulaCache != null)
                {
                    var formulaCalculateArg = new FormulaCalculateArg(true, Entity.RecalculateTotalTo100Percent);
                    await ExecuteSharedFunction(SharedFunction.FormulaCalculate, Entity, formulaCalculateArg);
                    await formulaHelper.RunEquations(Entity, automaticRunEvaluationEquation, automaticRunFinancialEquation);
                    // True only if the formula has an evaluation equation and automatic evaluation
                    // was requested; e.g. a formula without EvaluationEquationId reports false
                    // even after calculating.
                    equationWasExecuted = Entity.EvaluationEquationId != null && automaticRunEvaluationEquation;
                }
            }

            var result = new ExecutedFormulaFunctionResult(equationWasExecuted);
            return FunctionResponse.Ok(result);
        }
    }
}
