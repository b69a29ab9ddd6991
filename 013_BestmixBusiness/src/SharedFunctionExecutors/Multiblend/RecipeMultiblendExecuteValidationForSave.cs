/*
 * Checks before a multiblend save that every main recipe in the relevant dimensions has materials.
 * Unless the user holds the permission to ignore blocked recipes, it also checks that none of them
 * is blocked. Execute takes the client-side shared state from the argument, synchronises it and
 * chooses the dimensions to check. Failing formulas from all of them are collected into one
 * result, which is always returned as Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendExecuteValidationForSave), false)]
public class RecipeMultiblendExecuteValidationForSave : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendExecuteValidationForSave)} requires {nameof(RecipeMultiblendSharedState)}");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        RecipeMultiblendExecuteValidationForSaveResult result = new();
        await sharedState.SyncDataForOptimization();

        RecipeMultiblendDimensionHelper helper = new RecipeMultiblendDimensionHelper(Entity);
        List<int> dimensionIds;
        if (!Entity.IsMultiDimension)
        {
            // A single-dimension multiblend checks only the current dimension. A multi-dimension
            // one checks the ordered current and future dimensions that the helper derives from
            // FirstDimensionId.
            dimensionIds = new List<int>() { sharedState.CurrentDimensionId };
        }
        else
        {
           dimensionIds = helper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
        }

        foreach (int dimensionId in dimensionIds)
        {
            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

            // Despite its name, this list holds every main recipe of the dimension. Both
            // validators below receive it and report the failing formulas through the out list,
            // which the second call reuses.
            List<FormulaData> blockedRecipes = dimensionData.Formulas.Values.Where(x => x.Model.IsMainRecipe).ToList();
            if (!RecipeMultiblendDataHelper.ValidateAllRecipesHaveMaterials(blockedRecipes, BestmixToken.ErrMsg_MBSaveRecipeHasNoMaterials, out var mbBlockedRecipes))
            {
                result.FormulaErrors.AddRange(mbBlockedRecipes);
            }
            // The permission test runs first, so a user holding the ignore permission skips the
            // blocked-recipe validation entirely.
            if (!BusinessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) && !RecipeMultiblendDataHelper.ValidateThereAreNoBlockedRecipes(blockedRecipes, BestmixToken.MsgBox_CannotSaveProjectWithBlockedRecipes, out mbBlockedRecipes))
            {
                result.FormulaErrors.AddRange(mbBlockedRecipes);
            }
        }

        return FunctionResponse.Ok(result);
    }
}
