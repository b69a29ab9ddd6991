/*
 * Reports the current value of one material constraint field, and the sources it came from, for a
 * material inside a main formula of the current dimension. The JSON argument names the formula,
 * the material and the field. After the state is synchronized, the field name selects one of three
 * fields: production minimum, capacity or step value. The matching value and source flags are
 * copied into the result.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetSourceForProductionMinimumOrStepValue")]
public class RecipeMultiblendGetSourceForProductionMinimumOrStepValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetSourceForProductionMinimumOrStepValue requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var getSourceArg = args.Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg>();
        Ensure.That(getSourceArg is not null, "SharedFunction RecipeMultiblendGetSourceForProductionMinimumOrStepValue requires RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg");

        await sharedState.SyncDataForOptimization();
        var constraint = (await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId)).Formulas.GetValueForKey(getSourceArg.MainFormulaTypedId).MaterialConstraints.Find(getSourceArg.MaterialTypedId);

        // Declared without values, so the compiler requires every branch that does not throw to
        // assign all four.
        double? value;
        bool fromMaterialInfo;
        bool fromProductionParameters;
        bool fromLoadingSheet;

        // The comparison uses nameof, so the caller must send the exact property name, for example
        // "VisualCapacity". Renaming a property changes the string that is accepted.
        if (getSourceArg.FieldName == nameof(constraint.VisualProductionMinimum))
        {
            value = constraint.VisualProductionMinimum;
            fromMaterialInfo = constraint.ProductionMinimumFromMaterialInfo;
            fromProductionParameters = constraint.ProductionMinimumFromProductionParameters;
            // Only the step value tracks a loading-sheet source, so this flag is always false for
            // production minimum and capacity.
            fromLoadingSheet = false;
        }
        else if (getSourceArg.FieldName == nameof(constraint.VisualCapacity))
        {
            value = constraint.VisualCapacity;
            fromMaterialInfo = constraint.CapacityFromMaterialInfo;
            fromProductionParameters = constraint.CapacityFromProductionParameters;
            fromLoadingSheet = false;
        }
        else if (getSourceArg.FieldName == nameof(constraint.VisualStepValue))
        {
            value = constraint.VisualStepValue;
            fromMaterialInfo = constraint.StepValueFromMaterialInfo;
            fromProductionParameters = constraint.StepValueFromProductionParameters;
            fromLoadingSheet = constraint.StepValueFromLoadingSheet;
        }
        else
        {
            // Any field name other than the three handled above ends here with an exception, not
            // an empty result.
            throw new NotImplementedException();
        }

        // The result takes its arguments in this order: value, from material info, from production
        // parameters, from loading sheet.
        return FunctionResponse.Ok(new RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult(value, fromMaterialInfo, fromProductionParameters, fromLoadingSheet));
    }
}
