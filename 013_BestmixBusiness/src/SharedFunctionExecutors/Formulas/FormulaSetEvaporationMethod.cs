/*
 * Sets a formula's evaporation method by name and then re-applies evaporation through another
 * shared function, adding that function's result to this one's response. Optimization is marked
 * invalid first. The method enum is stored next. The current entity state then picks one of three
 * delegate calls. FormulaSetEvaporationTill is used when the formula has evaporation-till.
 * FormulaSetEvaporation is used for plain evaporation, and also, with a null value, when there is
 * neither. The equation auto-run requests are passed down only when a formula cache exists.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetEvaporationMethod", false)]
public class FormulaSetEvaporationMethod : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        FormulaSetEvaporationMethodArg arg = args.Json.FromJson<FormulaSetEvaporationMethodArg>()!;

        // An auto-run request counts only when a formula cache exists. For example, a true request
        // with a null cache passes false to the delegate.
        bool automaticRunEvaluationEquation = arg.AutomaticRunEvaluationEquation && Entity.FormulaRelatedData.FormulaCache != null;
        bool automaticRunFinancialEquation = arg.AutomaticRunFinancialEquation && Entity.FormulaRelatedData.FormulaCache != null;

        BestmixFormulaEvaporationMethod evaporationMethod =
            BestmixFormulaEvaporationMethod.GetByName(arg.EvaporationMethod)!;
        FormulaHelper formulaParamHelper = new(BusinessServices);
        formulaParamHelper.SetOptimizationInvalid(Entity);
        
        // The response from SetEnum is the one returned. Each branch below attaches the delegate's
        // result to it as JSON.
        FunctionResponse response = SetEnum(rt => rt.EvaporationMethodName, evaporationMethod);
        
        // HasEvaporation is tested before HasEvaporationTill, so it decides the branch when both
        // hold.
        if (Entity.HasEvaporation)
        {
            ExecutedFormulaFunctionResult evapResult = (await ExecuteSharedFunction(SharedFunction.FormulaSetEvaporation,
                new FormulaSetEvaporationArg(Entity.VisualEvaporation, automaticRunEvaluationEquation, automaticRunFinancialEquation,
                arg.Calculate, true))).Result.Json.FromJson<ExecutedFormulaFunctionResult>()!;
            response.WithJsonObject(evapResult);
        }
        else if (Entity.HasEvaporationTill)
        {
            ExecutedFormulaFunctionResult evapTillResult = (await ExecuteSharedFunction(
                SharedFunction.FormulaSetEvaporationTill,
                new FormulaSetEvaporationArg(Entity.VisualEvaporationTill, automaticRunEvaluationEquation, automaticRunFinancialEquation,
                arg.Calculate, true))).Result.Json.FromJson<ExecutedFormulaFunctionResult>()!;
            response.WithJsonObject(evapTillResult);
        }
        else
        {
            // With neither kind of evaporation, FormulaSetEvaporation is still called, with a null
            // value and false as the last argument. The calculate and auto-run flags are forwarded
            // unchanged.
            ExecutedFormulaFunctionResult noEvapResult = (await ExecuteSharedFunction(SharedFunction.FormulaSetEvaporation,
                new FormulaSetEvaporationArg((double?)null, automaticRunEvaluationEquation, automaticRunFinancialEquation,
                arg.Calculate, false))).Result.Json.FromJson<ExecutedFormulaFunctionResult>()!;
            response.WithJsonObject(noEvapResult);
        }
        
        return response;
    }
}
