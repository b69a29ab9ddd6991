/*
 * Re-prepares the main formula's recipe models for optimization after a recipe's optimization type
 * changes. It works on the RecipeMultiblendSharedState passed in by the client. It first syncs the
 * shared state, then reads the current dimension's data and the recipe's main formula. It
 * reinitializes the formula only when its InitializeRecipeModelsForOptimization phase is marked
 * dirty.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendFormulaOptimizationTypeChanged")]
    public class RecipeMultiblendFormulaOptimizationTypeChanged : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendFormulaOptimizationTypeChanged requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
            var typeChangedArg = args.Json.FromJson<RecipeMultiblendFormulaOptimizationTypeChangedArg>();
            // The sync runs before the dimension data and formula are read, so those lookups see
            // the synchronized state.
            await sharedState.SyncDataForOptimization();

            var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
            var formula = await sharedState.Dimensions.GetMainFormulaByRecipeId(
                Entity, sharedState.CurrentDimensionId, typeChangedArg.RecipeTypedId.Id);
            // Nothing happens when the recipe has no main formula in this dimension, or when its
            // phase is already clean; the call still returns Ok.
            if (formula is not null && formula.InitializationPhase.IsDirty(FormulaInitializationPhase.InitializeRecipeModelsForOptimization))
            {
                var formulaDataHelper = new FormulaDataHelper(BusinessServices);
                // Only this one formula is reinitialized. It is passed alongside all of the
                // dimension's formulas and both the global and the per-dimension related data.
                await formulaDataHelper.InitializeRecipeModelsForOptimization(
                    Entity,
                    [formula],
                    dimensionData.Formulas,
                    sharedState.GlobalFormulaRelatedData,
                    dimensionData.DimensionFormulaRelatedData);
            }

            return FunctionResponse.Ok();
        }
    }
}
