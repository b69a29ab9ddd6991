/*
 * Checks whether recipes about to be added to a multiblend are already used as subrecipes in the
 * current dimension. The recipe ids come from the argument's int list, and the shared state is
 * synced before the dimension data is read. Any problem is returned as a translation token name
 * inside an Ok response, not as a failure.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendExecuteValidationForAddRecipe", false)]
public class RecipeMultiblendExecuteValidationForAddRecipe : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendExecuteValidationForAddRecipe requires RecipeMultiblendSharedState");
        Ensure.NotNull(args.IntListNonNullable, "SharedFunction RecipeMultiblendExecuteValidationForAddRecipe requires recipe id to edit");

        var mainRecipeIds = args.IntListNonNullable;
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        await sharedState.SyncDataForOptimization();
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

        var validation = new List<string>();
        // The result wraps this same list, so messages added below are carried in it.
        var result = new RecipeMultiblendGenericValidationResult(validation);

        // Example: with ids [5, 7] and 7 among the dictionary keys, the intersection is non-empty
        // and one message is added. Only one message is added however many ids match. An empty
        // dictionary skips the intersection.
        if (dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.Any() && mainRecipeIds.Intersect(dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.Keys).Any())
        {
            validation.Add(BestmixToken.ErrMsg_MBAddRecipeIsAlreadyUsedAsSubrecipe.Name);
        }

        return FunctionResponse.Ok(result);
    }
}
