/*
 * Clears the sensitivity data of every recipe formula in the current multiblend dimension, using
 * the shared state passed in with the call. The state is synced for optimization first. The
 * dimension's formulas are then filtered to the Recipe domain type, and each one is handed to
 * FormulaDataHelper.ClearSensitivity.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendClearSensitivity", false)]
public class RecipeMultiblendClearSensitivity : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state arrives as a pass-through object that is not serialized, so this can
        // only run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendClearSensitivity requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        await sharedState.SyncDataForOptimization();
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
        var formulaDataHelper = new FormulaDataHelper(BusinessServices);

        // Formulas of other domain types keep their sensitivity. If the dimension has no recipe
        // formulas, Ok is still returned.
        foreach (var formulaData in dimensionData
                                    .Formulas
                                    .Where(x => x.Key.DomainType.Name == BestmixDomainType.Recipe.Name)
                                    .Select(x => x.Value))
        {
            formulaDataHelper.ClearSensitivity(formulaData);
        }

        return FunctionResponse.Ok();
    }
}
