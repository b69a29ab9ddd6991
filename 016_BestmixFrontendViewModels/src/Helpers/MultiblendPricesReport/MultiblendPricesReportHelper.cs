/*
 * Builds the data behind a multiblend prices report: the recipes that can be selected, the default
 * selections and forecast list, the dimension ids, and the raw-data spreadsheet sheet. The
 * constructor creates a SharedMultiblendPricesReport that points back to this helper, and a
 * raw-data sheet factory that is reused for every sheet request. GetSelectableRecipes collects
 * recipe ids from each dimension's forecast and filters the multiblend formulas by them. It also
 * stores the notOptimized flag, which CreateDataSheets later passes to the factory, so a selection
 * call with that flag has to come before sheet creation. The parameterless CreateDataSheets reads
 * its configuration and recipe ids from the shared report state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.Multiblend.PricesReport;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport
{
    public class MultiblendPricesReportHelper
    {
        private readonly RecipeMultiblend _multiblend;
        private readonly bool _useRecipeVersions;
        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        /// <summary>
        /// Written only by GetSelectableRecipes and read by CreateDataSheets, so it stays false
        /// until recipes have been requested.
        /// </summary>
        private bool NotOptimized;
        private readonly MultiblendPricesRawDataSheetFactory _multiblendPricesRawDataSheetFactory;
        
        public SharedMultiblendPricesReport ReportSharedState { get; }
        
        public MultiblendPricesReportHelper(RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices bestmixSharedBusinessServices, int? wdsDimensionId)
        {
            // Created before the fields below are assigned; the shared state reads its values from
            // the multiblend argument, not from this helper.
            ReportSharedState = new SharedMultiblendPricesReport(this, multiblend, wdsDimensionId);
            _multiblend = multiblend;
            _multiblendSharedState = multiblendSharedState;
            _multiblendPricesRawDataSheetFactory = new MultiblendPricesRawDataSheetFactory(multiblend, multiblendSharedState,
                bestmixSharedBusinessServices);
            _useRecipeVersions = bestmixSharedBusinessServices.ApplicationSettings.UseRecipeVersions;
        }

        public async Task<List<ListRecipe>> GetSelectableRecipes(bool notOptimized = false)
        {
            NotOptimized = notOptimized;
            // A set, so a recipe id that several dimensions report is counted once.
            var recipeIdsThatParticipate = new HashSet<int>();
            foreach (var dimensionId in _multiblendSharedState.Dimensions.GetDimensionIds)
            {
                    var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId);
                    var forecastHelper = new MultiblendForecastHelper(_multiblend, dimensionData.ForecastList);
                    recipeIdsThatParticipate.AddRange(forecastHelper.GetMainRecipeIdsForPricesReport(dimensionId, notOptimized));
            }
            // Keeps formulas marked Use whose id participates and whose Formula is a ListRecipe,
            // then keeps the first recipe for each DomainKey.
            var recipes = _multiblend.Formulas
                .Where(x => x.Use && recipeIdsThatParticipate.Contains(x.Id))
                .Select(x => x.Formula).OfType<ListRecipe>().DistinctBy(x => x.DomainKey).ToList();
            return recipes;
        }

        public List<int> GetDefaultSelectedRecipes(IReadOnlyList<ListRecipe> selectableRecipes)
        {
            // By default every selectable recipe is selected.
            return selectableRecipes.Select(x => x.Id).ToList();
        }
        
        public async Task<int> GetDefaultForecastList(int? dimensionId)
        {
            if (dimensionId.HasValue)
            {
                var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId.Value);
                return dimensionData.ForecastList.Id;
            }

            // Without a dimension the multiblend's own forecast list is used; .Value throws
            // InvalidOperationException when that id is null.
            return _multiblend.ForecastListId.Value;
        }

        public IEnumerable<int> GetDimensionIds()
        {
            // In multi-dimension mode the ids come from the selections, evaluated lazily;
            // otherwise a one-element array holds the single DimensionId.
            if (ReportSharedState.IsMultiDimension)
            {
                return ReportSharedState.DimensionSelections.Select(x => x.EntityId);
            }

            return new[] {ReportSharedState.DimensionId};
        }

        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
        {
            // ObjectCollection1 supplies the recipe ids for the report.
            return await CreateDataSheets(ReportSharedState.Configuration, ReportSharedState.Configuration.Selections.ObjectCollection1.EntityIds);
        }

        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets(Configuration configuration, IReadOnlyCollection<int> recipeIds)
        {
            var settings = configuration.Settings;
            // .Value throws when no report language is set.
            var languageId = settings.ReportLanguageId.Value;
            var productIds = configuration.Selections.ObjectCollection2.EntityIds;
            var forecastListId = settings.ForecastListId;
            // The null-conditional yields null dimension ids when the shared state has no
            // Dimensions.
            var dimensionIds = _multiblendSharedState.Dimensions?.GetDimensionIds;

            var rawDataSheet = await _multiblendPricesRawDataSheetFactory.Create(recipeIds, productIds, dimensionIds, forecastListId, settings.CalculateActiveProductPrice, languageId,
                _useRecipeVersions, NotOptimized);
            // The report consists of exactly one sheet, the raw-data sheet.
            return new List<NorrorelSpreadsheetSheet> {rawDataSheet};
        }
    }
}
