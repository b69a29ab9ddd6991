/*
 * Changes a material's market price in the ingredient price lists used by the recipe multiblend
 * and reports the price that results. The shared state passed through is synchronised first. The
 * code then picks the target dimension, either from the argument on multi-dimension entities or
 * from the current state otherwise. That dimension and every other selected dimension are visited,
 * but only those sharing the target's price list are changed. Each change goes through the prices
 * helper, a missing price may be replaced by a default through the costs helper, and production
 * comparison prices may be reset. The result carries the final price, whether it is a default, and
 * any blocking price list or material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialMarketPriceValue))]
public class RecipeMultiblendSetGlobalMaterialMarketPriceValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(
        FunctionArgument args)
    {
        (double? priceData, int blockedIngredientPricelistId, string blockedSellerIdFullname, int blockedMaterialId, string blockedMaterialIdFullname) newMarketPrice = (null, -1, null, -1, null);

        RecipeMultiblendSetGlobalMaterialMarketPriceValueArg setGlobalMaterialPriceValueArg =
            args.Json.FromJson<RecipeMultiblendSetGlobalMaterialMarketPriceValueArg>();
        
        Ensure.That(setGlobalMaterialPriceValueArg != null, 
            $"SharedFunction RecipeMultiblendSetGlobalMaterialMarketPriceValue requires RecipeMultiblendSetGlobalMaterialMarketPriceValueArg");

        // The pass-through object must be the shared state; it supplies the dimension data and the
        // current dimension.
        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendSetGlobalMaterialMarketPriceValue requires RecipeMultiblendSharedState");

        RecipeMultiblendSharedState currentState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        // Synchronised before any dimension data is read, so the price changes below work on
        // current data.
        await currentState.SyncDataForOptimization();

        var materialTypedId = setGlobalMaterialPriceValueArg.MaterialTypedId;
        var isConcentrate = setGlobalMaterialPriceValueArg.IsConcentrate;
        var siteId = setGlobalMaterialPriceValueArg.SiteId;

        var dimensionId = Entity.IsMultiDimension ? setGlobalMaterialPriceValueArg.DimensionId : currentState.CurrentDimensionId;

        double? newPrice = setGlobalMaterialPriceValueArg.NewValue;

        // The target dimension is listed first, so its price list is captured in the first
        // iteration before any other dimension is compared against it.
        var dimensionIds = new List<int> { dimensionId };

        if (Entity.IsMultiDimension)
        {
            // Other selected dimensions are added without the target itself, so the target is not
            // processed twice.
            dimensionIds.AddRange(Entity.DimensionSelections
                .Select(x => x.EntityId)
                .Where(x => x != dimensionId));
        }

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        int ingredientPricelistId = 0;

        UnitConverterPrice priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
        CostsHelper costsHelper = new CostsHelper((IBestmixSharedBusinessServices)BusinessServices, priceConverter);

        double? priceData = null!;
        bool isDefaultPrice = false;

        // Example: target 3 with price list 7, others 5 (list 7) and 8 (list 9); dimensions 3 and
        // 5 are changed and 8 is skipped.
        foreach (int currentDimensionId in dimensionIds)
        {
            RecipeMultiblendDimensionData dimensionData = await currentState.Dimensions.GetDimensionData(currentDimensionId);

            if (currentDimensionId == dimensionId)
            {
                ingredientPricelistId = dimensionData.IngredientPricelistId;
            }

            if (dimensionData.IngredientPricelistId == ingredientPricelistId)
            {
                // A price list id of 0 skips the price change, but the default-price step below
                // still runs with whatever newMarketPrice holds.
                if (dimensionData.IngredientPricelistId != 0)
                {
                    RecipeMultiblendCalculatePricesHelper priceMultiblendHelper = new RecipeMultiblendCalculatePricesHelper(BusinessServices, currentState, dimensionData, Entity);

                    newMarketPrice = await priceMultiblendHelper.ChangePrice(dimensionData.IngredientPricelistId, siteId, materialTypedId, newPrice);
                }

                (priceData, isDefaultPrice) = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(dimensionData.IngredientPricelistId, newMarketPrice.priceData, BestmixDomainType.Recipe.Name);
                    
                // Stored production prices are reset only when the comparison check passes and the
                // dimension is not already set to recalculate them.
                if (RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity) && !dimensionData.CompareWithProduction.RecalculateProductPrices)
                {
                    dimensionData.CompareWithProduction.ResetProductPrices();
                }
            }
        }

        // Returns the mapped id of the target dimension, not the caller's raw id.
        return FunctionResponse.Ok(new RecipeMultiblendSetGlobalMaterialMarketPriceValueResult(priceData, isDefaultPrice, (newMarketPrice.blockedIngredientPricelistId != -1 || (newMarketPrice.blockedMaterialId != -1)), newMarketPrice.blockedIngredientPricelistId, newMarketPrice.blockedSellerIdFullname, newMarketPrice.blockedMaterialId, newMarketPrice.blockedMaterialIdFullname, mappedDimensionId));
    }
}
