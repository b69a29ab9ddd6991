/*
 * Prepares recipe models for the multiblend's current dimension on the client side. The shared
 * state's data is synchronised first, and only then are the current dimension id, its dimension
 * data and its main formulas read. All of these, with the global and dimension formula data,
 * external constraints and nutrients, go to FormulaDataHelper.InitializeRecipeModels.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

#region I
#region S
#region CalculateAnalysisValues
 
[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendCalculateAnalysisValues))]
public class RecipeMultiblendCalculateAnalysisValues : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendCalculateAnalysisValues} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // Awaited before anything else is read from the shared state, so the dimension lookups and
        // GetMainFormulasWithoutSyncData below run on data that has already been synchronised.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimensionId);
        var formulaDataHelper = new FormulaDataHelper(BusinessServices);
        await formulaDataHelper.InitializeRecipeModels(
            Entity,
            mainFormulas,
            dimensionData.Formulas,
            sharedState.GlobalFormulaRelatedData,
            dimensionData.DimensionFormulaRelatedData,
            sharedState.ExternalConstraintsById,
            sharedState.INutrientsById,
            false);

        // The response carries no data: callers see only success or an exception from a failed
        // guard or awaited call.
        return FunctionResponse.Ok();
    }
}

#endregion CalculateAnalysisValues
#endregion S
#endregion I
