/*
 * Refreshes stock prices on the stock overview rows of a multiblend recipe for one site and
 * dimension. The shared state comes from the pass-through object. The rows, the stock type name,
 * the site and an optional dimension come from the JSON argument. The stock type name decides
 * which material set and which price list the prices helper uses, and the row collection is
 * returned afterwards.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Calculation;
using Bestmix.Domain.TranslateTokens;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendUpdateMaterialStockPrices", false)]
public class RecipeMultiblendUpdateMaterialStockPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendUpdateMaterialStockPrices requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        RecipeMultiblendUpdateMaterialStockPricesArg updateRowsArg = args.Json.FromJson<RecipeMultiblendUpdateMaterialStockPricesArg>();
        Norrorel.Framework.Exceptions.Ensure.That(updateRowsArg is not null, "SharedFunction RecipeMultiblendUpdateMaterialStockPrices requires RecipeMultiblendUpdateMaterialStockPricesArg");
        RecipeMultiblendMaterialStockOverviewRowCollection stockRows = updateRowsArg.StockRows;
        string stockTypeName = updateRowsArg.StockTypeName;
        int siteId = updateRowsArg.SiteId;
        // Falls back to the shared state's current dimension when the argument carries no
        // dimension id.
        int currentDimensionId = updateRowsArg.DimensionId ?? sharedState.CurrentDimensionId; //In heel veel gevallen zal dit gevuld zijn
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        int? MappedtmoDimensionId = new RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(currentDimensionId); //to mapped dim id
        RecipeMultiblendMaterialPricesHelper materialPricesHelper =
            await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, MappedtmoDimensionId, dimensionData, Entity);
        // Plain stock is priced with the dimension's stock price list against the global stock
        // cache held in the shared state rather than in the dimension.
        if (stockTypeName == BestmixStockSubType.Stock.Name)
        {
            materialPricesHelper.UpdateMaterialPrices(stockRows, siteId, dimensionData.StockPricelistId, sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Materials);
        }
        else if (stockTypeName == BestmixStockSubType.Contract.Name)
        {
            materialPricesHelper.UpdateMaterialPrices(stockRows, siteId, dimensionData.ContractStockPricelistId, dimensionData.MultiblendContractStockCache.Materials);
        }
        return FunctionResponse.Ok(stockRows);
    }
}
