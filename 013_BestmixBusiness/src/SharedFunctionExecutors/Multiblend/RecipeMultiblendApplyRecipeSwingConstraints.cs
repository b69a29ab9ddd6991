/*
 * Applies recipe swing constraints (min and max amounts) to the client-side multiblend shared
 * state. During the initial load of a multi-dimension entity it covers the current and future
 * dimensions, starting at the first dimension; otherwise it covers only the first dimension. For
 * each dimension it selects the recipes that are both project formulas and main recipes taking
 * part in the forecast. It then collects swing data for all of them before applying that data to
 * the shared state in a separate, tracked step.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendApplyRecipeSwingConstraints))]
public sealed class RecipeMultiblendApplyRecipeSwingConstraints : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this method only as an in-memory pass-through object, so
        // execution has to happen in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendApplyRecipeSwingConstraints)} requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var swingHelper = new RecipeMultiblendSwingHelper(BusinessServices, Entity);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);

        List<int> dimensionIds;
        if (sharedState.DuringInitialLoad && Entity.IsMultiDimension)
        {
            dimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
        }
        else
        {
            dimensionIds = [sharedState.FirstDimensionId];
        }

        // The dictionary maps each dimension id to the recipe ids that are selected for it.
        var recipesForDimension = new Dictionary<int, List<int>>(dimensionIds.Count);
        foreach (var dimensionId in dimensionIds)
        {
            recipesForDimension[dimensionId] = await GetRecipeIdsForDimension(dimensionHelper, sharedState.Dimensions, dimensionId);
        }

        // Phase 1: collect recipe data (min/max amounts) for all dimensions without touching
        // the shared state.
        RecipeMultiblendGetSwingDataForOptimizeResult swingData;
        using (NorrorelTracker.StartRequest($"{nameof(RecipeMultiblendApplyRecipeSwingConstraints)} - GetRecipeSwingData"))
        {
            // Gathering data for every dimension first means the shared state is changed only
            // after all reads have finished.
            swingData = await swingHelper.GetRecipeSwingData(recipesForDimension, dimensionIds);
        }

        // Phase 2: apply the collected data to the shared state.
        using (NorrorelTracker.StartRequest($"{nameof(RecipeMultiblendApplyRecipeSwingConstraints)} - ApplyRecipeConstraints"))
        {
            await swingHelper.ApplyRecipeConstraints(swingData, sharedState);
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// The result is the intersection of the mapped dimension's project formula ids and the main
    /// recipe ids that take part in this dimension's forecast. For example, project {1, 2, 3} and
    /// forecast {2, 3, 4} give 2 and 3, in hash set order, not sorted.
    /// </summary>
    private async Task<List<int>> GetRecipeIdsForDimension(
        RecipeMultiblendDimensionHelper dimensionHelper,
        RecipeMultiblendDimensions dimensions,
        int dimensionId)
    {
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var projectFormulaIds = dimensionHelper.GetProjectFormulas(mappedDimensionId).Select(x => x.Id).ToHashSet();

        var dimensionData = await dimensions.GetDimensionData(dimensionId);
        var forecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
        var recipeIdsInForecast = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId);

        projectFormulaIds.IntersectWith(recipeIdsInForecast);

        return projectFormulaIds.ToList();
    }
}
