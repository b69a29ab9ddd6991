using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Builds recipe models from the main formulas of the given recipes in the current dimension,
    /// using the client-side shared state.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendInitializeRecipeModels), false)]
    public class RecipeMultiblendInitializeRecipeModels : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state is passed by reference and not serialized, so a server context
            // would not have it.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendInitializeRecipeModels requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            // An empty recipe id list is rejected rather than treated as nothing to do.
            Ensure.That(args.IntListNonNullable.Count != 0, "SharedFunction RecipeMultiblendInitializeRecipeModels requires recipe ids to initialize");
            var recipeIds = args.IntListNonNullable;

            // make sure all data, like formula descriptions, versions and other data, is there that we need for initializing,
            // all the others datasets are either already loaded or unnecessary at this stage as we are interested in getting
            // specifically the main formulas of all these recipes, which is already considered part of the pristine data, no
            // need to change anything
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            // make sure only dimension 0 main formulas are returned!
            var recipeProjects = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(
                Entity, currentDimensionId, recipeIds);

            // No working data set is passed here, and the last argument is false.
            var helper = new FormulaDataHelper(BusinessServices, null);
            await helper.InitializeRecipeModels(
                Entity,
                recipeProjects,
                dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById,
                sharedState.INutrientsById,
                false);
            return FunctionResponse.Ok();
        }
    }
}
