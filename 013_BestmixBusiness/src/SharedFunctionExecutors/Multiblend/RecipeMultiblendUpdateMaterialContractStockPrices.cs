/*
 * Lets the material prices helper update the contract stock rows of one site for a dimension. It
 * uses the dimension's contract stock price list and the materials held in the contract stock
 * cache. The shared state must come in-process, and the argument is read as the stock-prices
 * argument type. The rows passed to the helper are returned as the response.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateMaterialContractStockPrices))]
    public class RecipeMultiblendUpdateMaterialContractStockPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire"
            );

            Ensure.NotNull(
                args.PassThroughObject,
                "SharedFunction RecipeMultiblendUpdateMaterialStockPrices requires RecipeMultiblendSharedState"
            );

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            // The argument is deserialised as the stock-prices type, which supplies the stock
            // rows, the site and the optional dimension id.
            var updateRowsArg =
                args.Json
                    .FromJson<RecipeMultiblendUpdateMaterialStockPricesArg>();

            Ensure.That(
                updateRowsArg != null,
                "SharedFunction RecipeMultiblendUpdateMaterialStockPrices requires RecipeMultiblendUpdateMaterialStockPricesArg"
            );

            var stockRows = updateRowsArg.StockRows;
            var siteId = updateRowsArg.SiteId;

            // A dimension id in the argument takes precedence over the shared state's current
            // dimension.
            var currentDimensionId = updateRowsArg.DimensionId ?? sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // The dimension data was fetched with the unmapped id, while the helper gets the
            // mapped one.
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

            var pricesHelper =
                await RecipeMultiblendMaterialPricesHelper.CreateInstance(
                    BusinessServices,
                    mappedDimensionId,
                    dimensionData,
                    Entity
                );

            // The prices come from the contract stock price list. The materials come from the
            // contract stock cache rather than from the entity's own material list.
            pricesHelper.UpdateMaterialPrices(
                stockRows,
                siteId,
                dimensionData.ContractStockPricelistId,
                dimensionData.MultiblendContractStockCache.Materials
            );

            // The same row list that was handed to the helper is returned.
            return FunctionResponse.Ok(stockRows);
        }
    }
}
