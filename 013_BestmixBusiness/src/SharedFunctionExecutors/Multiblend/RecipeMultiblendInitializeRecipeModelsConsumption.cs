using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Builds the consumption stage of the recipe models of the given main recipes for the current
    /// dimension.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendInitializeRecipeModelsConsumption), false)]
    public class RecipeMultiblendInitializeRecipeModelsConsumption : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendInitializeRecipeModelsConsumption requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            Ensure.That(args.IntListNonNullable.Count != 0, "SharedFunction RecipeMultiblendInitializeRecipeModelsConsumption requires recipe ids to initialize");
            var recipeIds = args.IntListNonNullable;

            // make sure all data, like formula descriptions, versions and other data,
            // is there that we need for initializing,
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var mainFormulas = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, currentDimensionId, recipeIds);

            var helper = new FormulaDataHelper(BusinessServices);
            // Consumption rests on the optimization stage, so that stage is brought up to date
            // first for the given recipes.
            await helper.InitializeRecipeModelsForOptimization(
                Entity,
                mainFormulas,
                dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData);
            await helper.InitializeRecipeModelsConsumption(
                Entity,
                currentDimensionId,
                mainFormulas,
                dimensionData.ForecastList,
                dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById,
                sharedState.INutrientsById);

            return FunctionResponse.Ok();
        }
    }
}
