/*
 * Builds the comparison rows for the result-parameter tab, choosing parameters by the ShowInResult
 * flag of their selection rather than InputByUser. Both formulas come from the
 * CompareRecipeSharedState passed in as PassThroughObject. Each formula's values are paired with
 * its selections by ParameterId, and table-typed parameters are left out. A left outer join on
 * ParameterId gives one row per kept source parameter and drops target-only parameters.
 * CalculateDifferences runs on each row before it is added.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareFormulaGetRowsForResultParameterTab")]
public class CompareFormulaGetRowsForResultParameterTab : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // PassThroughObject holds the state by reference and, according to the guard's message, is
        // not sent over the wire, so this must run client-side.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForResultParameterTab requires CompareRecipeSharedState");
        var sharedState = (CompareRecipeSharedState)args.PassThroughObject!;

        var rows = new CompareRecipeResultParametersRowCollection();

        // The inner join drops values that have no selection entry, and ShowInResult then decides
        // which of the paired values appear on this tab.
        var sourceParameterValues = sharedState.SourceFormula.ParameterValues
            .Join(sharedState.SourceFormula.ParameterSelectionValues.ParameterSelections,
                x => x.ParameterId,
                y => y.ParameterId,
                (ParameterValue, SelectionValue) => (ParameterValue, SelectionValue))
            .Where(x => x.SelectionValue.ShowInResult && x.ParameterValue.DataTypeName != BestmixParameterType.TableParameter.DisplayValue)
            .Select(x => x.ParameterValue);

        var targetParameterValues = sharedState.TargetFormula.ParameterValues
            .Join(sharedState.TargetFormula.ParameterSelectionValues.ParameterSelections,
                x => x.ParameterId,
                y => y.ParameterId,
                (ParameterValue, SelectionValue) => (ParameterValue, SelectionValue))
            .Where(x => x.SelectionValue.ShowInResult && x.ParameterValue.DataTypeName != BestmixParameterType.TableParameter.DisplayValue)
            .Select(x => x.ParameterValue);

        // Example: the source keeps parameters A and B, the target keeps A and C. The rows are A,
        // with both sides, and B, whose target side is a new value holding only B's ParameterId. C
        // gets no row.
        var leftOuterJoinResult =
            from sourceFormulaInputParameterValue in sourceParameterValues
            join targetFormulaInputParameterValue in targetParameterValues
                on sourceFormulaInputParameterValue.ParameterId equals targetFormulaInputParameterValue.ParameterId 
                into leftJoin
            from targetFormulaInputParameterValue in leftJoin.DefaultIfEmpty()
            select (sourceFormulaInputParameterValue, targetFormulaInputParameterValue: targetFormulaInputParameterValue ?? new() { ParameterId = sourceFormulaInputParameterValue.ParameterId });

        // ToList runs the deferred joins once, before the rows are built.
        foreach (var parameterValue in leftOuterJoinResult.ToList())
        {
            rows.Add(new CompareRecipeResultParametersRow(parameterValue.sourceFormulaInputParameterValue.Parameter)
                .SetSourceParameterValues(parameterValue.sourceFormulaInputParameterValue)
                .SetTargetParameterValues(parameterValue.targetFormulaInputParameterValue)
                .CalculateDifferences());
        }

        return FunctionResponse.OkTask(new FunctionArgument().WithPassThroughObject(rows));
    }
}
