/*
 * Recomputes material market prices for the market overview rows of a multiblend recipe, on the
 * client side. The shared state comes from the pass-through object. The rows, the site and an
 * optional dimension come from the JSON argument. The dimension's data and its mapped dimension id
 * are used to build a prices helper, which receives the rows, the site, the dimension's ingredient
 * price list and the entity's materials. The same row collection is then returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendUpdateMaterialMarketPrices", false)]
public class RecipeMultiblendUpdateMaterialMarketPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendUpdateMaterialMarketPrices requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        RecipeMultiblendUpdateMaterialMarketPricesArg updateRowsArg = args.Json.FromJson<RecipeMultiblendUpdateMaterialMarketPricesArg>();
        Norrorel.Framework.Exceptions.Ensure.That(updateRowsArg is not null, "SharedFunction RecipeMultiblendUpdateMaterialMarketPrices requires RecipeMultiblendUpdateMaterialMarketPricesArg");
        RecipeMultiblendMaterialMarketOverviewRowCollection marketRows = updateRowsArg.MarketRows;
        int siteId = updateRowsArg.SiteId;
        // When the argument carries no dimension id, the shared state's current dimension is used,
        // so rows can be priced for a dimension other than the current one.
        int currentDimensionId = updateRowsArg.DimensionId ?? sharedState.CurrentDimensionId; //In heel veel gevallen zal dit gevuld zijn
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        // The mapped id may be null. It is handed to the prices helper unchanged.
        int? MappedtmoDimensionId = new RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(currentDimensionId);
        RecipeMultiblendMaterialPricesHelper materialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, MappedtmoDimensionId, dimensionData, Entity);
        materialPricesHelper.UpdateMaterialPrices(marketRows, siteId, dimensionData.IngredientPricelistId, Entity.Materials);
        // The response carries the same row collection reference that was given to the helper.
        return FunctionResponse.Ok(marketRows);
    }
}
