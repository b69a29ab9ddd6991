/*
 * Changes the stock price of one material and returns where the price was written. The dimension
 * comes from the shared state's first dimension, not from the argument. The shared state is synced
 * first. If that dimension has a stock pricelist, the price is written through
 * RecipeMultiblendCalculatePricesHelper.ChangePrice. The resulting stock price, or null when
 * nothing was written, goes to CostsHelper for the missing-ingredient price table. The response
 * bundles that price, the table and pricelist identifiers, and the mapped first dimension id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialStockPriceValue))]
public class RecipeMultiblendSetGlobalMaterialStockPriceValue
    : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        (double? StockPrice, int PriceTableId, string PriceTableName, int PricelistId, string PricelistName) result = (null, -1, null, -1, null);
        var setGlobalMaterialPriceValueArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockPriceValueArg>();
        Ensure.That(setGlobalMaterialPriceValueArg != null, $"SharedFunction {nameof(RecipeMultiblendSetGlobalMaterialStockPriceValue)} requires {nameof(RecipeMultiblendSetGlobalMaterialStockPriceValueArg)}");
        // The pass-through object must be a RecipeMultiblendSharedState; the cast below relies on
        // this check.
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendSetGlobalMaterialStockPriceValue)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        // Awaited before any dimension lookup, so the dimension data and mapping below are read
        // after the sync completes.
        await sharedState.SyncDataForOptimization();

        var materialTypedId = setGlobalMaterialPriceValueArg.MaterialTypedId;
        var isConcentrate = setGlobalMaterialPriceValueArg.IsConcentrate;
        var siteId = setGlobalMaterialPriceValueArg.SiteId;
        var dimensionId = sharedState.FirstDimensionId;
        var value = setGlobalMaterialPriceValueArg.NewValue;

        var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        int? mappedFirstDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId);
        var unitConvertersHelper = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
        var costsHelper = new CostsHelper(BusinessServices, unitConvertersHelper);
        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        // A null pricelist id becomes 0. That skips ChangePrice, and 0 is still passed on to the
        // missing-ingredient step.
        var dimensionStockPricelistId = dimensionData.StockPricelistId.GetValueOrDefault();
        if (dimensionStockPricelistId != 0)
        {
            result = await new RecipeMultiblendCalculatePricesHelper(BusinessServices, sharedState, dimensionData, Entity).ChangePrice(dimensionStockPricelistId, siteId, materialTypedId, value);
        }

        // Add the same price to the missing ingredient price table
        double? missingIngredientPrice;
        (missingIngredientPrice, var missingIngredientPriceWasUsed) = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(dimensionStockPricelistId, result.StockPrice,
            BestmixDomainType.Recipe.Name);
        // The third value is true when either id differs from -1. For example, (5.0, 12, "A", -1,
        // null) gives true, and the untouched default tuple gives false.
        return FunctionResponse.Ok(new RecipeMultiblendSetGlobalMaterialStockPriceValueResult(missingIngredientPrice, missingIngredientPriceWasUsed, result is { PriceTableId: not -1 } or { PricelistId: not -1 }, 
            result.PriceTableId, result.PriceTableName, result.PricelistId, result.PricelistName, mappedFirstDimensionId));
    }
}
