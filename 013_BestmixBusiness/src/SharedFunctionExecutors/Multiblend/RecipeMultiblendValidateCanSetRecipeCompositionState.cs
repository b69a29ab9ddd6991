/*
 * Works out which main recipes may move to a requested composition state across all dimensions of
 * the multiblend. Each recipe in the argument is checked dimension by dimension. Once a dimension
 * refuses a recipe, later dimensions skip it and the refusal stands. The result holds only the
 * recipes that every checked dimension allowed. A dimension refuses a recipe only when its formula
 * is Free, has an optimizable sub recipe and the requested state is Manual.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Calculation;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendValidateCanSetRecipeCompositionState", false)]
public class RecipeMultiblendValidateCanSetRecipeCompositionState : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendValidateCanSetRecipeCompositionState requires RecipeMultiblendSharedState");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.Json, "SharedFunction RecipeMultiblendValidateCanSetRecipeCompositionState requires RecipeMultiblendValidateCanSetRecipeCompositionStateArg");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        RecipeMultiblendValidateCanSetRecipeCompositionStateArg validateCanSetArgs = args.Json.FromJson<RecipeMultiblendValidateCanSetRecipeCompositionStateArg>();
        string newCompositionStateName = validateCanSetArgs.CompositionStateName;    
        // Holds the latest verdict per recipe. An entry can turn false but never back, because
        // entries that are false are not checked again.
        Dictionary<NorrorelTypedId, bool> wasActionAllowedByRecipeTypedId = new();
        //We werken voor alle dimensies de data bij	
        List<int> dimensionIds = sharedState.Dimensions.GetDimensionIds;	
        foreach (int dimensionId in dimensionIds)	
        {		
            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);	
            foreach (NorrorelTypedId mainRecipeTypedId in validateCanSetArgs.MainRecipeTypedIds)
            {
                // Checks a recipe when it has no verdict yet or is still allowed. For example, a
                // recipe allowed in dimension 1 and refused in dimension 2 ends as false, and
                // dimension 3 no longer checks it.
                if (!wasActionAllowedByRecipeTypedId.TryGetValue(mainRecipeTypedId, out bool wasActionAllowed) || wasActionAllowed)
                {
                    bool actionAllowedInDimensionId = CheckIfActionAllowedInDimension(dimensionData, mainRecipeTypedId, newCompositionStateName, sharedState);
                    wasActionAllowedByRecipeTypedId[mainRecipeTypedId] = actionAllowedInDimensionId;	
                }
            }
        }
        // With no dimensions or no recipes the dictionary stays empty, so the returned set is
        // empty.
        return FunctionResponse.Ok(new RecipeMultiblendValidateCanSetRecipeCompositionStateResult(wasActionAllowedByRecipeTypedId.Where(x=>x.Value is true).Select(x =>x.Key).ToHashSet()));
    }
    private bool CheckIfActionAllowedInDimension(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId mainRecipeTypedId, string newCompositionStateName,
        RecipeMultiblendSharedState sharedState)
    {
        // A recipe without a formula in this dimension is allowed here.
        if (dimensionData.Formulas.TryGetValue(mainRecipeTypedId, out FormulaData? formulaData))
        {
            if (RecipeMultiblendDataHelper.HasAnyOptimizableSubRecipe(mainRecipeTypedId, dimensionData))
            {    
                // Only the move from Free to Manual is refused. Every other pair of current and
                // requested state passes.
                if (formulaData.CompositionStateName == BestmixFormulaCompositionState.Free.Name)
                {    
                    if (newCompositionStateName == BestmixFormulaCompositionState.Manual.Name)
                    {
                        return false;
                    }
                }
            }
        }
        return true;	
    }	
}
