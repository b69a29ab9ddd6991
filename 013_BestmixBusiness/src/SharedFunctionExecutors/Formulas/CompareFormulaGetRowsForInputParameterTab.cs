/*
 * Builds the comparison rows for the input-parameter tab of the recipe comparison, reading both
 * formulas from a CompareRecipeSharedState that is handed in as PassThroughObject. Each formula's
 * parameter values are paired with its parameter selections by ParameterId. Only values marked
 * InputByUser and not of table type are kept. Source values are then left-outer-joined to target
 * values, so every kept source parameter yields one row, while parameters only the target has get
 * none. The finished rows go back as the pass-through object of a new FunctionArgument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareFormulaGetRowsForInputParameterTab")]
public class CompareFormulaGetRowsForInputParameterTab : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The state object is passed by reference rather than serialized, so the executor must run
        // in a client context; this guard checks that before the cast below.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForInputParameterTab requires CompareRecipeSharedState");
        var sharedState = (CompareRecipeSharedState)args.PassThroughObject!;

        var rows = new CompareRecipeInputParametersRowCollection();

        // Enumerable.Join is an inner join: a parameter value with no matching selection is
        // dropped, and a ParameterId with two selections yields two pairs.
        var sourceParameterValues = sharedState.SourceFormula.ParameterValues
            .Join(sharedState.SourceFormula.ParameterSelectionValues.ParameterSelections,
                x => x.ParameterId,
                y => y.ParameterId,
                (ParameterValue, SelectionValue) => (ParameterValue, SelectionValue))
            .Where(x => x.SelectionValue.InputByUser && x.ParameterValue.DataTypeName != BestmixParameterType.TableParameter.DisplayValue)
            .Select(x => x.ParameterValue);

        var targetParameterValues = sharedState.TargetFormula.ParameterValues
            .Join(sharedState.TargetFormula.ParameterSelectionValues.ParameterSelections,
                x => x.ParameterId,
                y => y.ParameterId,
                (ParameterValue, SelectionValue) => (ParameterValue, SelectionValue))
            .Where(x => x.SelectionValue.InputByUser && x.ParameterValue.DataTypeName != BestmixParameterType.TableParameter.DisplayValue)
            .Select(x => x.ParameterValue);

        // When the target lacks a parameter, a new value carrying only the source's ParameterId
        // stands in, so the row still has a target side to compare against.
        var leftOuterJoinResult =
            from sourceFormulaInputParameterValue in sourceParameterValues
            join targetFormulaInputParameterValue in targetParameterValues
                on sourceFormulaInputParameterValue.ParameterId equals targetFormulaInputParameterValue.ParameterId
                into leftJoin
            from targetFormulaInputParameterValue in leftJoin.DefaultIfEmpty()
            select (sourceFormulaInputParameterValue, targetFormulaInputParameterValue: targetFormulaInputParameterValue ?? new() { ParameterId = sourceFormulaInputParameterValue.ParameterId });

        foreach (var parameterValue in leftOuterJoinResult.ToList())
        {
            // Each row is filled with both sides and then has CalculateDifferences run on it
            // before it is added.
            rows.Add(new CompareRecipeInputParametersRow(parameterValue.sourceFormulaInputParameterValue.Parameter)
                .SetSourceParameterValues(parameterValue.sourceFormulaInputParameterValue)
                .SetTargetParameterValues(parameterValue.targetFormulaInputParameterValue)
                .CalculateDifferences());
        }

        return FunctionResponse.OkTask(new FunctionArgument().WithPassThroughObject(rows));
    }
}
