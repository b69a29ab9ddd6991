// The first commit's RecipeMultiblendInitializeRecipeModelsConsumption, kept here unchanged: it fetched the consumption
// data and the recipes' serving bases from the server in one batch (BusinessServices.ExecuteFunctionBatchAsync,
// FunctionArgument.WithApiFunctionArguments, BestmixAppUserSettingNames/Types/Scopes, NewtonsoftExtensions.DeserializeAsBson,
// JsonNetConvert.BsonSettings) and handed them to an InitializeRecipeModelsConsumption overload taking the fetched
// FormulaData, the serving pairs and the consumption weight unit, and to a FormulaDataHelper(services, WorkingDataSet)
// constructor. None of these exist anywhere in the tree and no handler serves the two API functions, so the executor in
// RecipeMultiblendInitializeRecipeModelsConsumption.cs builds: it initialises the given main recipes locally with the
// first commit's FormulaDataHelper.InitializeRecipeModelsForOptimization/InitializeRecipeModelsConsumption. This file is
// left out of the build.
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
    /// Builds recipe models from consumption data fetched from the API, together with the serving
    /// basis of each recipe, for the current dimension.
    /// </summary>
    [ExecutesSharedFunction(SharedFunction.RecipeMultiblendInitializeRecipeModelsConsumption, false)]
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

            // The consumption call is given this session-scoped setting key, which is built from
            // the progress indication template.
            var userSettingKey = string.Format(BestmixAppUserSettingNames.CommonAppProgressIndicationTemplate,
                BestmixAppUserSettingTypes.CatchWeightWorkingDataProgress, BestmixAppUserSettingScopes.SessionScope);
            // Both calls go out in one batch; the responses are read by position, first
            // consumption and then servings, so this order must stay the same.
            var responses = await BusinessServices.ExecuteFunctionBatchAsync<string>([
                string.Format(ApiFunction.RecipeMultiblendInitializeConsumption, userSettingKey),
                ApiFunction.RecipeGetServingsByRecipeIds
            ], [
                args.WithApiFunctionArguments(recipeIds.Select(recipeId =>
                    NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId))),
                args.WithApiFunctionArguments(recipeIds)
            ]);

            // The consumption result comes as BSON, while the servings come as plain JSON pairs of
            // ints.
            var multiblendBsonData = NewtonsoftExtensions.DeserializeAsBson<List<FormulaData>>(
                responses.First().Json, Enums.JsonNetConvert.BsonSettings);

            var multiblendServingBasisBsonData =
                responses.Last().Json.FromJson<List<Tuple<int, int>>>();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

            var helper = new FormulaDataHelper(BusinessServices, WorkingDataSet);
            // Consumption weights are handled in the consumption weight unit of the working data
            // set.
            await helper.InitializeRecipeModelsConsumption(
                Entity,
                multiblendBsonData,
                dimensionData.Formulas,
                multiblendServingBasisBsonData,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById,
                sharedState.INutrientsById,
                WorkingDataSet.ConsumptionWeightUnitId);

            return FunctionResponse.Ok();
        }
    }
}
