/*
 * Runs the formula equations for Entity using the context map, simulation, feeding sheet and
 * recalculate-total options from the JSON argument. The equation helper is built anew for each
 * call. A failed result becomes a Fail response carrying its reason, and any other result is
 * returned in an Ok response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Equations;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaExecuteEquation", false)]
    public class FormulaExecuteEquation : BestmixSharedFunctionExecutor<Formula>
    {
        public override async System.Threading.Tasks.Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var argument = args.Json.FromJson<FormulaExecuteEquationArg>();
            var equationHelper = await ExecuteFormulaEquationHelper.BuildExecuteFormulaEquationHelper(BusinessServices);
            var result = await equationHelper.Execute(Entity, argument.EquationContextMap, argument.Simulation, argument.FeedingSheet, argument.RecalculateTotal);
            return result.IsFailed ? FunctionResponse.Fail(result.FailureReason, null, null) : FunctionResponse.Ok(result);
        }
    }
}
