/*
 * Builds the material rows of a multiblend consumption report, one group per consumption type:
 * total consumption, market, stock and contract stock. CreateMaterialRows picks the dimension ids
 * and runs CreateMaterialRowsForDimension for each one at the same time. Each builder follows the
 * same path: a shared function builds raw rows as JSON, a second shared function updates prices
 * once per site and hands back the whole collection, and the result is mapped to Row objects. Both
 * calls carry the multiblend and its shared state as the pass-through object. The two display
 * helpers turn id -1 into translated "global" labels.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.SharedFunctions;
using static Bestmix.Business.Helpers.Multiblend.ConsumptionReport.Material.MultiblendMaterialRawDataSheetFactory;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.Material
{
    public class MultiblendMaterialRowFactory
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly RecipeMultiblend _multiblend;
        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        /// <summary>
        /// Working data set built from the business services context in the constructor; it is read
        /// only as the second fallback for the dimension description.
        /// </summary>
        private readonly WorkingDataSet _wds;

        public MultiblendMaterialRowFactory(
            RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices businessServices)
        {
            _multiblend = multiblend;
            _multiblendSharedState = multiblendSharedState;
            _businessServices = businessServices;
            _wds = new WorkingDataSet(businessServices.Context);
        }

        /// <summary>
        /// Returns the rows for every relevant dimension when the multiblend is multi-dimensional,
        /// otherwise only for the shared state's current dimension.
        /// </summary>
        public async Task<List<Row>> CreateMaterialRows(bool isMarketConsumption, int dataLanguageId)
        {
            if (_multiblend.IsMultiDimension)
            {
                var dimensionSelectionIds = _multiblend.DimensionSelections.Select(x => x.EntityId).ToList();
                // With no selections or with two or more, -1 (global) is put first. For example,
                // selections [5, 7] become [-1, 5, 7] and none becomes [-1]. A single selection
                // [5] stays [5] and gets no global rows.
                if (dimensionSelectionIds.Count == 0 || dimensionSelectionIds.Count > 1)
                {
                    dimensionSelectionIds.Insert(0, -1);
                }

                // All dimensions are built concurrently. Task.WhenAll returns results in task
                // order, so the flattened list keeps the order of dimensionSelectionIds with
                // global first.
                var nested = await Task.WhenAll(dimensionSelectionIds.Select(x => CreateMaterialRowsForDimension(isMarketConsumption, dataLanguageId, x)));
                return nested.SelectMany(rows => rows).ToList();
            }

            return await CreateMaterialRowsForDimension(isMarketConsumption, dataLanguageId, _multiblendSharedState.CurrentDimensionId);
        }

        /// <summary>
        /// Starts the builders enabled by the multiblend's calculation flags and concatenates their
        /// rows in this order: total consumption, market, stock, contract stock.
        /// </summary>
        private async Task<List<Row>> CreateMaterialRowsForDimension(bool isMarketConsumption, int dataLanguageId, int dimensionId)
        {
            var tasks = new List<Task<List<Row>>>
            {
                BuildTotalConsumptionRows(isMarketConsumption, dataLanguageId, dimensionId)
            };

            // Market rows appear when any one of the three calculation flags is set, not only the
            // contract flag.
            if (_multiblend.CalculateWithStock || _multiblend.CalculateWithContractStock || _multiblend.CalculateWithContract)
            {
                tasks.Add(BuildMarketRows(dataLanguageId, dimensionId));
            }

            if (_multiblend.CalculateWithStock)
            {
                // Stock rows are built only for the first dimension in the shared state, for -1
                // and for 0. For ids [-1, 5, 7] with first dimension 5, stock rows therefore
                // appear twice, for -1 and 5, and never for 7.
                if (dimensionId == _multiblendSharedState.FirstDimensionId || dimensionId == -1 || dimensionId == 0)
                {
                    tasks.Add(BuildStockRows(dataLanguageId, dimensionId));
                }
            }

            if (_multiblend.CalculateWithContractStock)
            {
                tasks.Add(BuildContractStockRows(dataLanguageId, dimensionId));
            }

            // The builders run concurrently and share _multiblend and _multiblendSharedState,
            // which is passed through to every shared function call.
            var all = await Task.WhenAll(tasks);
            return all.SelectMany(rows => rows).ToList();
        }

        /// <summary>
        /// Total consumption rows. Prices come from the project template's apply flags, and the
        /// displayed price depends on whether any calculation flag selects average prices.
        /// </summary>
        private async Task<List<Row>> BuildTotalConsumptionRows(bool isMarketConsumption, int dataLanguageId, int dimensionId)
        {
            // The template flags are nullable; GetValueOrDefault below turns a missing flag into
            // false.
            var applyStock = _multiblendSharedState.ProjectTemplate.ApplyStock;
            var applyContractStock = _multiblendSharedState.ProjectTemplate.ApplyContractStock;
            var applyContract = _multiblendSharedState.ProjectTemplate.ApplyContract;
            var applyTransfer = _multiblendSharedState.ProjectTemplate.ApplyTransfer;

            var response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildMaterialConsumptionOverviewRows, _multiblend, new RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg(isMarketConsumption, dataLanguageId, dimensionId).WithPassThroughObject(_multiblendSharedState));

            var materialConsumptionRows = response.Result.Json.FromJson<RecipeMultiblendMaterialConsumptionOverviewRowCollection>();
            // sites is a deferred query over the first collection object. It is evaluated again on
            // every use: in the loop, and for each row in the final Where. Updated collections do
            // not change the site set.
            var sites = materialConsumptionRows.Select(row => row.SiteId).Distinct();
            sites = FilterOutGlobalSiteIfNeeded(sites);
            // The sites run one after another because each call receives the collection returned
            // by the previous one. Price updates for all sites accumulate in the final
            // materialConsumptionRows.
            foreach (var site in sites)
            {
                response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateMaterialConsumptionPrices, _multiblend, new RecipeMultiblendUpdateMaterialConsumptionPricesArg(materialConsumptionRows, site, applyStock.GetValueOrDefault(), applyContractStock.GetValueOrDefault(), applyContract.GetValueOrDefault(), applyTransfer.GetValueOrDefault(), dimensionId).WithPassThroughObject(_multiblendSharedState));

                materialConsumptionRows = response.Result.Json.FromJson<RecipeMultiblendMaterialConsumptionOverviewRowCollection>();
            }

            // The configured default ingredient price is held in base units; the converter
            // expresses it in the current unit system so it matches the visual prices.
            var converter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

            var defaultIngredientPriceInReports = converter.ConvertValueFromBaseToUnitSystem(
                _businessServices.ApplicationSettings.DefaultIngredientPriceInReports);

            // Average prices are shown whenever stock, contract stock or contract calculation is
            // on, the same condition that enables market rows.
            var useAveragePrice =
                _multiblend.CalculateWithStock ||
                _multiblend.CalculateWithContractStock ||
                _multiblend.CalculateWithContract;

            // Rows whose site was dropped by FilterOutGlobalSiteIfNeeded are left out. When the
            // global site is filtered away, its rows never reach the report.
            return materialConsumptionRows.Where(row => sites.Contains(row.SiteId)).Select(materialConsumptionRow => new Row
            {
                MaterialCode = materialConsumptionRow.Code,
                MaterialDescription = materialConsumptionRow.Description,
                MaterialCustomerDescription = materialConsumptionRow.MaterialCustomer,
                MaterialSiteDescription = materialConsumptionRow.MaterialSite,
                Site = GetSiteDisplayValue(materialConsumptionRow.SiteId, materialConsumptionRow.Site),
                MaterialVersion = materialConsumptionRow.MaterialVersion,
                DimensionDescription = GetDimensionDisplayValue(materialConsumptionRow.DimensionId),
                ConsumptionType = ConsumptionType.TotalConsumption.TranslateToken.TokenTranslatedValue,
                Price =
                    ((materialConsumptionRow.IsIngredient
                     && useAveragePrice && !materialConsumptionRow.VisualAveragePrice.HasValue)
                     || (materialConsumptionRow.IsIngredient && !useAveragePrice && !materialConsumptionRow.VisualPrice.HasValue)
                     || (materialConsumptionRow.IsIngredient && materialConsumptionRow.IsPriceDefault))
                        ? defaultIngredientPriceInReports
                        : (useAveragePrice ? materialConsumptionRow.VisualAveragePrice : materialConsumptionRow.VisualPrice),
                Consumption = materialConsumptionRow.VisualConsumption,
                ProductConsumption = materialConsumptionRow.VisualProductConsumption,
                Minimum = materialConsumptionRow.VisualMinimum,
                Maximum = materialConsumptionRow.VisualMaximum,
                CostUnit = materialConsumptionRow.VisualCostPerUnit,
                From = materialConsumptionRow.VisualFrom,
                Till = materialConsumptionRow.VisualTill,
                LowerPrice = materialConsumptionRow.VisualLowerPrice,
                UpperPrice = materialConsumptionRow.VisualUpperPrice,
                MaterialArticleCode = materialConsumptionRow.MaterialArticleCode,
                MaterialArticleDescription = materialConsumptionRow.MaterialArticleDescription
            }).ToList();
        }

        /// <summary>
        /// Market rows follow the same build, update-per-site and map steps as total consumption,
        /// with the market update function and always the plain VisualPrice.
        /// </summary>
        private async Task<List<Row>> BuildMarketRows(int dataLanguageId, int dimensionId)
        {
            var response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildMaterialMarketOverviewRows, _multiblend, new RecipeMultiblendBuildMaterialMarketOverviewRowsArg(dataLanguageId, dimensionId).WithPassThroughObject(_multiblendSharedState));

            var marketRows = response.Result.Json.FromJson<RecipeMultiblendMaterialMarketOverviewRowCollection>();
            var sites = marketRows.Select(row => row.SiteId).Distinct();
            sites = FilterOutGlobalSiteIfNeeded(sites);

            foreach (var site in sites)
            {
                response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateMaterialMarketPrices, _multiblend, new RecipeMultiblendUpdateMaterialMarketPricesArg(marketRows, site, dimensionId).WithPassThroughObject(_multiblendSharedState));

                marketRows = response.Result.Json.FromJson<RecipeMultiblendMaterialMarketOverviewRowCollection>();
            }

            var converter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

            var defaultIngredientPriceInReports = converter.ConvertValueFromBaseToUnitSystem(
                _businessServices.ApplicationSettings.DefaultIngredientPriceInReports);

            return marketRows.Where(row => sites.Contains(row.SiteId)).Select(marketRow => new Row
            {
                MaterialCode = marketRow.Code,
                MaterialDescription = marketRow.Description,
                MaterialCustomerDescription = marketRow.MaterialCustomer,
                MaterialSiteDescription = marketRow.MaterialSite,
                Site = GetSiteDisplayValue(marketRow.SiteId, marketRow.Site),
                MaterialVersion = marketRow.MaterialVersion,
                DimensionDescription = GetDimensionDisplayValue(marketRow.DimensionId),
                ConsumptionType = ConsumptionType.Market.TranslateToken.TokenTranslatedValue,
                Price = marketRow.IsIngredient && (!marketRow.VisualPrice.HasValue || marketRow.IsPriceDefault) ? defaultIngredientPriceInReports : marketRow.VisualPrice,
                Consumption = marketRow.VisualConsumption,
                ProductConsumption = marketRow.VisualProductConsumption,
                Minimum = marketRow.VisualMinimum,
                Maximum = marketRow.VisualMaximum,
                CostUnit = marketRow.VisualCostPerUnit,
                From = marketRow.VisualFrom,
                Till = marketRow.VisualTill,
                LowerPrice = marketRow.VisualLowerPrice,
                UpperPrice = marketRow.VisualUpperPrice,
                MaterialArticleCode = marketRow.MaterialArticleCode,
                MaterialArticleDescription = marketRow?.MaterialArticleDescription
            }).ToList();
        }

        /// <summary>
        /// Stock rows: same pattern, with the stock subtype named in the update argument.
        /// </summary>
        private async Task<List<Row>> BuildStockRows(int dataLanguageId, int dimensionId)
        {
            var response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildMaterialStockOverviewRows, _multiblend, new RecipeMultiblendBuildMaterialStockRowsArg(dataLanguageId, dimensionId).WithPassThroughObject(_multiblendSharedState));

            var stockRows = response.Result.Json.FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
            var sites = stockRows.Select(row => row.SiteId).Distinct();
            sites = FilterOutGlobalSiteIfNeeded(sites);

            foreach (var site in sites)
            {
                // nameof gives the literal "Stock", which selects the stock subtype for the shared
                // update function; the contract builder passes "Contract" to the same function.
                response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateMaterialStockPrices, _multiblend, new RecipeMultiblendUpdateMaterialStockPricesArg(stockRows, nameof(BestmixStockSubType.Stock), site, dimensionId).WithPassThroughObject(_multiblendSharedState));

                stockRows = response.Result.Json.FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
            }

            var converter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

            var defaultIngredientPriceInReports = converter.ConvertValueFromBaseToUnitSystem(
                _businessServices.ApplicationSettings.DefaultIngredientPriceInReports);

            return stockRows.Where(row => sites.Contains(row.SiteId)).Select(stockRow => new Row
            {
                MaterialCode = stockRow.Code,
                MaterialDescription = stockRow.Description,
                MaterialCustomerDescription = stockRow.MaterialCustomer,
                MaterialSiteDescription = stockRow.MaterialSite,
                Site = GetSiteDisplayValue(stockRow.SiteId, stockRow.Site),
                MaterialVersion = stockRow.MaterialVersion,
                DimensionDescription = GetDimensionDisplayValue(stockRow.DimensionId),
                ConsumptionType = ConsumptionType.Stock.TranslateToken.TokenTranslatedValue,
                Price = stockRow.IsIngredient && (!stockRow.VisualPrice.HasValue || stockRow.IsPriceDefault) ? defaultIngredientPriceInReports : stockRow.VisualPrice,
                Consumption = stockRow.VisualConsumption,
                ProductConsumption = stockRow.VisualProduction,
                Minimum = stockRow.VisualMinimum,
                Maximum = stockRow.VisualMaximum,
                CostUnit = stockRow.VisualCostPerUnit,
                From = stockRow.VisualFrom,
                Till = stockRow.VisualTill,
                LowerPrice = stockRow.VisualLowerPrice,
                UpperPrice = stockRow.VisualUpperPrice,
                MaterialArticleCode = stockRow.MaterialArticleCode,
                MaterialArticleDescription = stockRow.MaterialArticleDescription
            }).ToList();
        }

        /// <summary>
        /// Contract stock rows reuse the stock build argument and stock row collection type. They
        /// differ from BuildStockRows only in the build function, the "Contract" subtype and the
        /// Contract consumption type label.
        /// </summary>
        private async Task<List<Row>> BuildContractStockRows(int dataLanguageId, int dimensionId)
        {
            var response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildMaterialContractStockOverviewRows, _multiblend, new RecipeMultiblendBuildMaterialStockRowsArg(dataLanguageId, dimensionId).WithPassThroughObject(_multiblendSharedState));

            var contractStockRows = response.Result.Json.FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
            var sites = contractStockRows.Select(row => row.SiteId).Distinct();
            sites = FilterOutGlobalSiteIfNeeded(sites);
            foreach (var site in sites)
            {
                response = await _businessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateMaterialStockPrices, _multiblend, new RecipeMultiblendUpdateMaterialStockPricesArg(contractStockRows, nameof(BestmixStockSubType.Contract), site, dimensionId).WithPassThroughObject(_multiblendSharedState));

                contractStockRows = response.Result.Json.FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
            }

            var converter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

            var defaultIngredientPriceInReports = converter.ConvertValueFromBaseToUnitSystem(
                _businessServices.ApplicationSettings.DefaultIngredientPriceInReports);

            return contractStockRows.Where(row => sites.Contains(row.SiteId)).Select(row => new Row
            {
                MaterialCode = row.Code,
                MaterialDescription = row.Description,
                MaterialCustomerDescription = row.MaterialCustomer,
                MaterialSiteDescription = row.MaterialSite,
                Site = GetSiteDisplayValue(row.SiteId, row.Site),
                MaterialVersion = row.MaterialVersion,
                DimensionDescription = GetDimensionDisplayValue(row.DimensionId),
                ConsumptionType = ConsumptionType.Contract.TranslateToken.TokenTranslatedValue,
                Price = row.IsIngredient && (!row.VisualPrice.HasValue || row.IsPriceDefault) ? defaultIngredientPriceInReports : row.VisualPrice,
                Consumption = row.VisualConsumption,
                ProductConsumption = row.VisualProduction,
                Minimum = row.VisualMinimum,
                Maximum = row.VisualMaximum,
                CostUnit = row.VisualCostPerUnit,
                From = row.VisualFrom,
                Till = row.VisualTill,
                LowerPrice = row.VisualLowerPrice,
                UpperPrice = row.VisualUpperPrice,
                MaterialArticleCode = row.MaterialArticleCode,
                MaterialArticleDescription = row.MaterialArticleDescription
            }).ToList();
        }

        /// <summary>
        /// Drops -1 only when at most two distinct sites are present, meaning global alone or
        /// global plus one site. Example: {-1, 4} gives {4}, {-1, 4, 6} stays as is, and {-1} gives
        /// an empty set, so every row is then filtered out. The result is deferred and
        /// re-enumerates the source.
        /// </summary>
        private IEnumerable<int> FilterOutGlobalSiteIfNeeded(IEnumerable<int> sites)
        {
            IEnumerable<int> result = sites;
            if (result.Contains(-1) && result.Count() <= 2)
            {
                result = result.Where(site => site != -1);
            }

            return result;
        }

        /// <summary>
        /// A null or -1 dimension falls back, in order, to the multiblend's own dimension, then the
        /// working data set's dimension, then the translated global label. Any other id is looked
        /// up in the list object cache.
        /// </summary>
        private string GetDimensionDisplayValue(int? dimensionId)
        {
            if (!dimensionId.HasValue || dimensionId.Value == -1)
            {
                if (_multiblend.DimensionId.HasValue)
                {
                    return _multiblend.Dimension.DescriptionText;
                }
                else if (_wds.DimensionId.HasValue)
                {
                    return _wds.Dimension.DescriptionText;
                }

                return BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue;
            }

            return _businessServices.ListObjectCache
                .Get<ListDimension>(dimensionId.Value)
                .DescriptionText;
        }

        /// <summary>
        /// Id -1 shows the translated global label; any other id shows the site description carried
        /// on the row.
        /// </summary>
        private string GetSiteDisplayValue(int siteId, string siteDescription)
        {
            if (siteId == -1)
            {
                return BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue;
            }

            return siteDescription;
        }
    }
}
