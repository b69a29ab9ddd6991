/*
 * Builds the sheets of a multiblend consumption spreadsheet report and offers the recipes a user
 * may pick for it. GetSelectableRecipes walks the forecast of each dimension to find participating
 * main recipes, and by default all of them are selected. CreateDataSheets takes the chosen recipe
 * IDs and settings, either directly or from the report's shared configuration. It then asks four
 * sheet factories for one sheet each; the constructor builds these factories once, over the same
 * multiblend and shared state.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.Multiblend.ConsumptionReport;
using Bestmix.Business.Helpers.Multiblend.ConsumptionReport.Material;
using Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RawData;
using Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RecipeOverview;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport
{
    public class MultiblendConsumptionReportHelper
    {
        readonly RecipeMultiblend _multiblend;
        readonly RecipeMultiblendSharedState _multiblendSharedState;
        readonly MultiblendConsumptionRawDataSheetFactory _multiblendConsumptionRawDataSheetFactory;
        readonly MultiblendMaterialRawDataSheetFactory _multiblendMaterialRawDataSheetFactory;
        readonly MultiblendConsumptionRecipeOverviewRawDataSheetFactory _multiblendConsumptionRecipeOverviewRawDataSheetFactory;
        readonly MultiblendConsumptionParameterSettingsSheetFactory _multiblendConsumptionParameterSettingsSheetFactory;

        /// <summary>
        /// Only the material sheet factory receives this flag; the other sheets are built without
        /// it.
        /// </summary>
        readonly bool _isMarketConsumption;

        public MultiblendConsumptionReportHelper(RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices bestmixSharedBusinessServices, bool isMarketConsumption)
        {
            _multiblend = multiblend;
            _multiblendSharedState = multiblendSharedState;

            // The three raw data factories share the multiblend, its shared state and the business
            // services, while the parameter settings factory needs only the list object cache.
            _multiblendConsumptionRawDataSheetFactory = new MultiblendConsumptionRawDataSheetFactory(multiblend, multiblendSharedState, bestmixSharedBusinessServices);
            _multiblendMaterialRawDataSheetFactory = new MultiblendMaterialRawDataSheetFactory(multiblend, multiblendSharedState, bestmixSharedBusinessServices);
            _multiblendConsumptionRecipeOverviewRawDataSheetFactory = new MultiblendConsumptionRecipeOverviewRawDataSheetFactory(multiblend, multiblendSharedState, bestmixSharedBusinessServices);
            _multiblendConsumptionParameterSettingsSheetFactory = new MultiblendConsumptionParameterSettingsSheetFactory(bestmixSharedBusinessServices.ListObjectCache);

            _isMarketConsumption = isMarketConsumption;
        }

        public async Task<List<ListRecipe>> GetSelectableRecipes()
        {
            // A set, because several dimensions can report the same main recipe ID; the union over
            // all dimensions decides which recipes are offered.
            var recipeIdsThatParticipate = new HashSet<int>();
            var dimensionIds = _multiblendSharedState.Dimensions.GetDimensionIds;
            foreach (var dimensionId in dimensionIds)
            {
                // Dimension data is fetched and awaited one dimension at a time, and each forecast
                // list gets its own helper.
                var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId);
                var forecastHelper = new MultiblendForecastHelper(_multiblend, dimensionData.ForecastList);
                recipeIdsThatParticipate.AddRange(forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false));
            }

            // Keeps formula entries marked for use whose entry Id was reported by a forecast,
            // drops formulas that are not ListRecipe, and keeps the first recipe per Id, so a
            // recipe listed twice appears once.
            var selectableRecipes = _multiblend.Formulas
                .Where(x => x.Use && recipeIdsThatParticipate.Contains(x.Id))
                .Select(x => x.Formula)
                .OfType<ListRecipe>()
                .DistinctBy(x => x.Id)
                .ToList();

            return selectableRecipes;
        }

        /// <summary>
        /// Every selectable recipe starts selected; an empty input yields an empty list.
        /// </summary>
        public List<int> GetDefaultSelectedRecipes(IReadOnlyList<ListRecipe> selectableRecipes)
        {
            return selectableRecipes.Select(x => x.Id).ToList();
        }

        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets(SharedMultiblendConsumptionReport reportSharedState)
        {
            // The report's first object collection holds the selected recipe IDs.
            var recipeIds = reportSharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
            var configurationSettings = reportSharedState.Configuration.Settings;

            return await CreateDataSheets(recipeIds, configurationSettings);
        }

        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets(List<int> recipeIds, ConfigurationSettings configurationSettings)
        {
            // A report language must be set before any sheet is built; a null ReportLanguageId
            // throws InvalidOperationException here.
            var languageId = configurationSettings.ReportLanguageId!.Value;

            var rawDataSheet = await _multiblendConsumptionRawDataSheetFactory.Create(recipeIds, configurationSettings.CalculateConsumptionActiveProduct, configurationSettings.IsConsolidatedComsumption, languageId);
            var materialRawDataSheet = await _multiblendMaterialRawDataSheetFactory.Create(_isMarketConsumption, languageId);
            var recipeOverviewRawDataSheet = await _multiblendConsumptionRecipeOverviewRawDataSheetFactory.Create(recipeIds, languageId);
            // When the stock cache has no stock list, 0 is passed as the stock list ID.
            var parameterSettingsRawDataSheet = await _multiblendConsumptionParameterSettingsSheetFactory.Create(_multiblendSharedState.Dimensions, languageId, _multiblendSharedState.FirstDimensionId, _multiblendSharedState.GlobalFormulaRelatedData.MultiblendStockCache.Stocklist?.Id ?? 0);

            // The sheets come back in fixed order: raw data, material, recipe overview, parameter
            // settings.
            return [rawDataSheet, materialRawDataSheet, recipeOverviewRawDataSheet, parameterSettingsRawDataSheet];
        }
    }
}
