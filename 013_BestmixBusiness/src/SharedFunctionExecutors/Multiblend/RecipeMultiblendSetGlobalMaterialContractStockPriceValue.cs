/*
 * Changes a material's contract-stock price on a recipe multiblend and reports the resulting
 * price. Execute requires the RecipeMultiblendSharedState passed through, syncs it and picks the
 * requested dimension. In multi-dimension mode it also visits every other selected dimension. Each
 * visited dimension whose contract-stock pricelist equals the requested dimension's is repriced
 * through RecipeMultiblendCalculatePricesHelper. CostsHelper then supplies a fallback when no
 * ingredient price exists. The response carries the price, the default flag, an updated flag, ids
 * and names from the last price change, and the mapped dimension.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockPriceValue))]
    public class RecipeMultiblendSetGlobalMaterialContractStockPriceValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            (double? Price, int CurrentIngredientPriceId, string IngredientPricelistName, int PricelistPriceId, string PricelistPriceName) result = (null, -1, null, -1, null);

            var setGlobalMaterialPriceValueArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialContractStockPriceValueArg>();
            Ensure.That(setGlobalMaterialPriceValueArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialContractStockPriceValue requires RecipeMultiblendSetGlobalMaterialContractStockPriceValueArg");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetGlobalMaterialContractStockPriceValue requires RecipeMultiblendSharedState");
            
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
            // Synced before any dimension data is read, so the loop works on current values.
            await sharedState.SyncDataForOptimization();
            
            var materialTypedId = setGlobalMaterialPriceValueArg.MaterialTypedId;
            var isConcentrate = setGlobalMaterialPriceValueArg.IsConcentrate;
            var siteId = setGlobalMaterialPriceValueArg.SiteId;
            // In single-dimension mode, the argument's DimensionId is ignored in favour of the
            // shared state's current dimension.
            var dimensionId = !Entity.IsMultiDimension ? sharedState.CurrentDimensionId : setGlobalMaterialPriceValueArg.DimensionId;
            double? value = setGlobalMaterialPriceValueArg.NewValue;

            // The requested dimension comes first, and the Where below keeps it from appearing
            // twice. The loop relies on this order, because the first pass sets the reference
            // pricelist.
            List<int> dimensionIds = new List<int> { dimensionId };
            if (Entity.IsMultiDimension)
                dimensionIds.AddRange(Entity.DimensionSelections.Select(x => x.EntityId).Where(x => x != dimensionId));            // In multidimension mode calculate for all other selected dimensions having the same ingredient price

            var mappedHelper = new RecipeMultiblendDimensionHelper(Entity);
            var mappedDimensionId = mappedHelper.GetMappedDimensionId(dimensionId);

            var ingredientPricelistId = 0;
            var unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
            var helper = new CostsHelper(BusinessServices, unitConverterPrice);

            double? priceData = null;
            var isDefaultPrice = false;

            // Example: dimensions 3, 5 and 7 have pricelists 12, 12 and 9, and 3 is requested.
            // Dimension 3 sets the reference to 12 and is repriced, 5 matches and is repriced, and
            // 7 is skipped.
            foreach (var currentDimensionId in dimensionIds)
            {
                var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

                if (currentDimensionId == dimensionId)
                    ingredientPricelistId = currentDimensionData.ContractStockPricelistId.GetValueOrDefault();

                // A missing pricelist reads as 0. If the requested dimension has none, only other
                // dimensions without a pricelist match.
                var pricelistId = currentDimensionData.ContractStockPricelistId.GetValueOrDefault();

                // priceData and isDefaultPrice are overwritten for each matching dimension, so the
                // last match decides the reported values.
                if (pricelistId == ingredientPricelistId)
                {
                    // Pricelist 0 skips ChangePrice. The result then keeps its previous value,
                    // which may still be the -1 marker, and only the fallback runs.
                    if (pricelistId != 0)
                    {
                        var helper2 = new RecipeMultiblendCalculatePricesHelper(BusinessServices, sharedState, currentDimensionData, Entity);
                        result = await helper2.ChangePrice(pricelistId, siteId, materialTypedId, value);
                    }

                    (priceData, isDefaultPrice) = helper.ApplyPriceForMissingIngredientPriceIfRequired(pricelistId, result.Price, BestmixDomainType.Recipe.Name);
                }
            }

            // True when ChangePrice returned an ingredient price id or a pricelist price id other
            // than -1.
            var isPriceUpdated = result.CurrentIngredientPriceId != -1 || result.PricelistPriceId != -1;

            // mappedDimensionId belongs to the requested dimension, not to the last dimension
            // visited.
            return FunctionResponse.Ok(new RecipeMultiblendSetGlobalMaterialContractStockPriceValueResult(priceData, isDefaultPrice, isPriceUpdated, result.CurrentIngredientPriceId, result.IngredientPricelistName, result.PricelistPriceId, result.PricelistPriceName, mappedDimensionId));
        }
    }
}
