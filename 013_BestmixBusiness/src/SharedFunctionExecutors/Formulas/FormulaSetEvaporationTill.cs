/*
 * Applies an evaporation-till value to a formula. It clears the ingredients cache, sets the value
 * through FormulaEvaporationHelper and removes evaporation constraints. When Calculate is
 * requested and the formula has a cache, it recalculates and then runs equations. The response
 * reports whether an evaluation equation is left to be executed.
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

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetEvaporationTill", false)]
public class FormulaSetEvaporationTill : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FormulaSetEvaporationArg formulaEvaporationArg = args.Json.FromJson<FormulaSetEvaporationArg>()!;
        double? evaporation = formulaEvaporationArg.Evaporation;

        // Determine whether equation runs are allowed (respect existing cache)
        bool automaticRunEvaluationEquation = formulaEvaporationArg.AutomaticRunEvaluationEquation && (Entity.FormulaRelatedData.FormulaCache != null);
        bool automaticRunFinancialEquation = formulaEvaporationArg.AutomaticRunFinancialEquation && (Entity.FormulaRelatedData.FormulaCache != null);

        var formulaEvaporationHelper = new FormulaEvaporationHelper(BusinessServices);
        Entity.IngredientsCache = null;
        // The evaporation value goes in the third position and the second is null. Calculate and
        // true are forwarded.
        await formulaEvaporationHelper.SetEvaporation(Entity, null, evaporation, formulaEvaporationArg.Calculate, true);

        var formulaHelper = new FormulaHelper(BusinessServices);

        var sharedHelper = new SharedFormulaHelper(ApplicationSettings);
        sharedHelper.CleanupEvaporationConstraints(Entity, true);
        bool hasEvaluationEquationsToBeExecuted = false;
        if (formulaEvaporationArg.Calculate)
        {
            // The cache is checked again after the evaporation change. Without a cache, or when
            // Calculate is false, no recalculation happens and the result is false.
            bool formulaAreCalculated = Entity.FormulaRelatedData?.FormulaCache != null;
            if (formulaAreCalculated)
            {
                FormulaCalculateArg carg2 = new FormulaCalculateArg(true, Entity.RecalculateTotalTo100Percent);
                // FormulaCalculate runs before RunEquations, so the equations see the recalculated
                // formula.
                await ExecuteSharedFunction(SharedFunction.FormulaCalculate, Entity, carg2);

                await formulaHelper.RunEquations(Entity, automaticRunEvaluationEquation, automaticRunFinancialEquation);
                // True only when the formula has an evaluation equation id and auto-run was
                // allowed.
                hasEvaluationEquationsToBeExecuted = Entity.EvaluationEquationId.HasValue && automaticRunEvaluationEquation;
            }
        }

        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(hasEvaluationEquationsToBeExecuted));
    }
}
