/*
 * Copies an edited contract into the client-side multiblend shared state, which arrives as the
 * function's pass-through object. The shared state is synced first, and then the cached contract
 * with the entity's id is overwritten from the entity. When that contract's analysis holds values,
 * an analysis calculator is built for it. The calculator is used to take over missing analysis
 * values from the contract's ingredient into the entity.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Contracts;

[ExecutesSharedFunction(nameof(UpdateContractInMultiblendSharedState), false)]
public sealed class UpdateContractInMultiblendSharedState : BestmixSharedFunctionExecutor<Contract>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The pass-through object exists only in the client process, so the function refuses to
        // run in any other context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction UpdateContractInMultiblendSharedState requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        await sharedState.SyncDataForOptimization();

        Contract cachedContract = sharedState.GlobalFormulaRelatedData.MultiblendContractsById[Entity.Id];
        cachedContract.OverwriteFrom(Entity);
        
        if (cachedContract.Analysis.WithoutEmpty(false).Any() == true)
        {
            var analysis = await AnalysisCalculatorFactory.BuildAnalysisCalculator(cachedContract, BusinessServices);
            var ingredient = sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById[cachedContract.IngredientId];
            RecipeMultiblendDataHelper.TakeOverMissingIngredientAnalysisValuesInContract(analysis, ingredient, Entity);
        }

        return FunctionResponse.Ok();
    }
}
