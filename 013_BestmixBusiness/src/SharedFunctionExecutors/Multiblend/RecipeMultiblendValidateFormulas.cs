/*
 * Collects errors for participating main formulas that allow manual analysis but are not manual. A
 * single-dimension entity is checked only for the shared state's current dimension. A
 * multi-dimension entity is checked for each dimension in the ordered list of current and future
 * dimensions built from the first dimension. All dimensions add their errors to one result, which
 * is returned as the response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Calculation;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendValidateFormulas", false)]
public class RecipeMultiblendValidateFormulas : BestmixSharedFunctionExecutor<RecipeMultiblend>
{    
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendValidateFormulasResult requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        RecipeMultiblendValidateFormulasResult result = new(); //Because we use pairs in FormulaMessageRow
        if (!Entity.IsMultiDimension)
        {
            // A null dimension id makes the local function fall back to the shared state's current
            // dimension.
            await HandleDimensionHelper(result, null);
        }
        else
        {
            RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);
            // The list starts at the shared state's first dimension rather than the current one.
            List<int> dimensionIdsOrderedList = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
            foreach (int dimensionId in dimensionIdsOrderedList)
            {
                await HandleDimensionHelper(result, dimensionId);
            }
        }
        return FunctionResponse.Ok(result);
        async Task HandleDimensionHelper(RecipeMultiblendValidateFormulasResult result, int? dimensionId)
        {
            int currentDimensionId = dimensionId ?? sharedState.CurrentDimensionId;
            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            MultiblendForecastHelper forecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
            // Only formulas whose recipe the forecast reports as participating in this dimension
            // are checked below.
            var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId, false, true);            
            //IsManual
            IEnumerable<FormulaData> formulas = (await sharedState.Dimensions.GetMainFormulas(Entity, currentDimensionId)).Where(x => recipeIdsThatParticipate.Contains(x.RecipeId));                      
            foreach (FormulaData formulaData in formulas)
            {
                // One error row is added per dimension in which the formula meets this condition,
                // so a formula checked in three dimensions can yield up to three rows.
                if (formulaData.AllowManualAnalysis && !formulaData.IsManual)
                {
                    result.FormulaErrors.Add(new FormulaMessageRow(formulaData.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeManualAnalysisError)));
                }
            }     
        }
    }
}
