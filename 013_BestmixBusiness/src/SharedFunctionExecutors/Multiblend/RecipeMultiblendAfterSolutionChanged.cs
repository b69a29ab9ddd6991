/*
 * Re-prepares the client-side multiblend state after the solution changes, walking dimensions from
 * the shared state's FirstDimensionId onward. A single-dimension project processes only that id; a
 * multi-dimension project processes the ordered current and future ids from the dimension helper.
 * For each dimension, it marks the basic-data phase of non-fixed, non-manual main recipes dirty,
 * optionally runs the compare-with-production calculation, and then recalculates first-level
 * included recipe prices. The permission check, price converter and costs helper are built once
 * and shared by all dimensions.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendAfterSolutionChanged")]
public class RecipeMultiblendAfterSolutionChanged : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendAfterSolutionChanged requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        await sharedState.SyncDataForOptimization();

        // Decided once from the context permissions and the entity, then applied to every
        // processed dimension.
        var compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
        var costsHelper = new CostsHelper(BusinessServices, priceConverter);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var currentDimensionId = sharedState.FirstDimensionId;
        var allCurrentAndFutureDimensionIds = !Entity.IsMultiDimension ? [currentDimensionId] : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(currentDimensionId);
        // Dimensions are awaited one after another, in the order the list gives.
        foreach (var dimensionId in allCurrentAndFutureDimensionIds)
        {
            await ProcessDimension(dimensionId, compareWithProduction, dimensionHelper, costsHelper, priceConverter, sharedState);
        }

        return FunctionResponse.Ok();
    }

    private async Task ProcessDimension(
        int dimensionId,
        bool compareWithProduction,
        RecipeMultiblendDimensionHelper dimensionHelper,
        CostsHelper costsHelper,
        UnitConverterPrice priceConverter,
        RecipeMultiblendSharedState sharedState)
    {
        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        // The mapped id may be null; it is passed on unchanged to the price calculation.
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        // Only non-fixed, non-manual main recipes get their BasicDataInitialized phase flagged
        // dirty; fixed or manual ones keep their phase state.
        foreach (var mainRecipe in dimensionData.Formulas.Values
                     .Where(x => x.Model.IsMainRecipe && !x.IsFixed && !x.IsManual))
        {
            mainRecipe.InitializationPhase.MakeDirty(FormulaInitializationPhase.BasicDataInitialized);
        }

        if (compareWithProduction)
        {
            // The helper is created anew for each dimension that needs the comparison.
            var helper = await MultiblendCompareWithProductionHelper.CreateInstance(BusinessServices);
            await helper.CalculateCompareWithProduction(dimensionId, Entity, sharedState);
        }

        // Included recipe prices are computed after the optional comparison step, using this
        // dimension's formulas, related data and ingredient price list.
        RecipeMultiblendCalculatePricesHelper.CalculateFirstLevelIncludedRecipePrices(
            Entity.MaterialConstraints,
            mappedDimensionId,
            dimensionData.Formulas,
            dimensionData.DimensionFormulaRelatedData,
            dimensionData.IngredientPricelistId,
            costsHelper);
    }
}
