/*
 * Fills the price columns of position monitor rows for one site in the shared state's current
 * dimension. A site id of -1 clears the visual prices of all rows. Any other site first refreshes
 * prices on three material sets, each with its own price list of the dimension: the entity's
 * market materials, the global stock cache and the dimension's contract stock cache. Rows of that
 * site then get an average price from a costs-aware prices helper. They also get the market, stock
 * and contract stock price data of the material found in each set. The row collection from the
 * argument is returned in both cases.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendUpdateMaterialPositionMonitorPrices", false)]
public class RecipeMultiblendUpdateMaterialPositionMonitorPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendUpdateMaterialPositionMonitorPrices requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        RecipeMultiblendUpdateMaterialPositionMonitorPricesArg updateRowsArg = args.Json.FromJson<RecipeMultiblendUpdateMaterialPositionMonitorPricesArg>();
        Norrorel.Framework.Exceptions.Ensure.That(updateRowsArg is not null, "SharedFunction RecipeMultiblendUpdateMaterialPositionMonitorPrices requires RecipeMultiblendUpdateMaterialPositionMonitorPricesArg");
        int siteId = updateRowsArg.SiteId;
        // The dimension always comes from the shared state here. The argument is read only for its
        // site and its rows.
        int currentDimensionId = sharedState.CurrentDimensionId;
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);          
        RecipeMultiblendDimensionHelper dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);       
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        RecipeMultiblendMaterialPricesHelper materialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, mappedDimensionId, dimensionData, Entity);
        // A site id of -1 skips every price lookup. All rows, whatever their own site, have their
        // visual prices cleared.
        if (siteId == -1)                                                                    
        {
            foreach (RecipeMultiblendMaterialPositionMonitorRow row in updateRowsArg.MaterialRows)
            {
                row.ClearVisualPrices();
            }                    
        }
        else                                                                                      
        {
            UnitConverterPrice unitConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
            CostsHelper costsHelper = new CostsHelper(BusinessServices, unitConverter);
            // A second helper for the same dimension, built synchronously with the costs helper.
            // It supplies only the average price; the first helper refreshes the three material
            // sets.
            RecipeMultiblendMaterialPricesHelper costsPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, mappedDimensionId, dimensionData, Entity, costsHelper);
            // -1 is used as the price list key into the price cache and is also passed as the
            // composition state to GetMaterialPrice.
            const int noCompositionState = -1;               
            FormulaProjectMaterialCollection formulaMarketMaterialCollection = Entity.Materials;
            // The stock cache belongs to the shared global data, while the contract stock cache
            // belongs to this dimension. Either may be null.
            FormulaProjectMaterialCollection? formulaStockMaterialCollection = sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Materials;
            FormulaProjectMaterialCollection? formulaContractStockMaterialCollection = dimensionData.MultiblendContractStockCache.Materials;
            materialPricesHelper.UpdateMaterialPrices(siteId, dimensionData.IngredientPricelistId, formulaMarketMaterialCollection);
            // A null stock or contract stock set is replaced by an empty collection for this call.
            // The loop below still reads the nullable originals, so a null set simply finds
            // nothing.
            materialPricesHelper.UpdateMaterialPrices(siteId, dimensionData.StockPricelistId, formulaStockMaterialCollection ?? new FormulaProjectMaterialCollection());
            materialPricesHelper.UpdateMaterialPrices(siteId, dimensionData.ContractStockPricelistId, formulaContractStockMaterialCollection ?? new FormulaProjectMaterialCollection());
            // Looks up the site first, then key -1, in the dimension's price cache. A missing
            // level at either step yields an empty dictionary, so a site without cached prices
            // still gives GetMaterialPrice a map to read.
            var tstPricesForNoCompositionState = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId
                .GetValueForKey(siteId)?.GetValueForKey(noCompositionState) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();    
            // Rows of other sites are left as they are. With siteId 3 and rows for sites 3 and 5,
            // only the site 3 rows change.
            foreach (RecipeMultiblendMaterialPositionMonitorRow row in updateRowsArg.MaterialRows.Where(x => x.SiteId == siteId)) 
            {
                row.VisualAveragePrice = costsPricesHelper.GetMaterialPrice(noCompositionState,row.MaterialTypedId, tstPricesForNoCompositionState); 
                // Each set is searched by material id and the mapped dimension id. When a material
                // is missing from a set, the row keeps whatever price data it had for that set.
                FormulaProjectMaterial? marketMaterial = formulaMarketMaterialCollection.Find(row.MaterialTypedId, false, mappedDimensionId);
                if (marketMaterial != null)
                {
                    row.SetMarketPriceData(marketMaterial);
                }
                FormulaProjectMaterial? stockMaterial = formulaStockMaterialCollection?.Find(row.MaterialTypedId, false, mappedDimensionId);
                if (stockMaterial != null)
                {
                    row.SetStockPriceData(stockMaterial);
                }
                FormulaProjectMaterial? contractStockMaterial = formulaContractStockMaterialCollection?.Find(row.MaterialTypedId, false, mappedDimensionId);
                if (contractStockMaterial != null)
                {
                    row.SetContractStockPriceData(contractStockMaterial);
                }
            }
        }
        return FunctionResponse.Ok(updateRowsArg.MaterialRows);
    }
}
