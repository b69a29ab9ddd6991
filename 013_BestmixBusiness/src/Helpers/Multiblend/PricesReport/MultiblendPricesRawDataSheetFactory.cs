/*
 * Builds the "Raw data" worksheet of the multiblend prices report, with price rows for the chosen
 * recipes, price lists, dimensions and forecast list. The constructor creates a price row factory
 * and a materials helper over the same multiblend, shared state and business services. Create
 * first has CreateRows synchronize the shared state and refresh the materials, then hand row
 * building to the price row factory, and only after that builds the column list. The
 * useRecipeVersions flag is used in three places (row creation, columns and ToDataRow), so the
 * extra version information column and its cells always appear together.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Reporting;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend.PricesReport
{
    public class MultiblendPricesRawDataSheetFactory
    {
        /// <summary>
        /// The same instance is given to both helpers built in the constructor, and CreateRows
        /// synchronizes it before any price rows are produced.
        /// </summary>
        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        private readonly MultiblendPriceRowFactory _priceRowFactory;
        private readonly RecipeMultiblendMaterialsHelper _materialsHelper;
        private const string Title = "Raw data";

        public MultiblendPricesRawDataSheetFactory(
            RecipeMultiblend multiblend,
            RecipeMultiblendSharedState multiblendSharedState,
            IBestmixSharedBusinessServices businessServices
        )
        {
            _multiblendSharedState = multiblendSharedState;
            _priceRowFactory = new MultiblendPriceRowFactory(multiblend, multiblendSharedState, businessServices);
            _materialsHelper = new RecipeMultiblendMaterialsHelper(businessServices, multiblendSharedState, multiblend);
        }

        /// <summary>
        /// notOptimized defaults to false and, like the other arguments, is only passed on to
        /// CreateRows; the same useRecipeVersions value has to reach both CreateColumns and
        /// ToDataRow so that cell counts match column counts.
        /// </summary>
        public async Task<NorrorelSpreadsheetSheet> Create(
            IReadOnlyCollection<int> selectedRecipeIds,
            IReadOnlyCollection<int> selectedPriceListIds,
            IReadOnlyCollection<int> dimensionIds,
            int forecastListId,
            bool calculateActiveProductPrices,
            int reportLanguageId,
            bool useRecipeVersions,
            bool notOptimized = false
        )
        {

            var rows = await CreateRows(
                selectedRecipeIds,
                selectedPriceListIds,
                dimensionIds,
                forecastListId,
                calculateActiveProductPrices,
                reportLanguageId,
                useRecipeVersions,
                notOptimized
            );

            // Columns depend only on the flag and not on the row data, so the sheet has 17
            // columns, or 18 with recipe versions, even when no rows are returned.
            var columns = CreateColumns(useRecipeVersions);
            var sheet = new NorrorelSpreadsheetSheet(Title, columns);
            // Passing the flag to ToDataRow gives 18 cells per row when version information is on
            // and 17 when it is off, matching what CreateColumns produced.
            sheet.AddRows(rows, r => r.ToDataRow(useRecipeVersions));

            return sheet;
        }

        private async Task<List<Row>> CreateRows(
            IReadOnlyCollection<int> selectedRecipeIds,
            IReadOnlyCollection<int> selectedPriceListIds,
            IReadOnlyCollection<int> dimensionIds,
            int forecastListId,
            bool calculateActiveProductPrices,
            int dataLanguageId,
            bool useRecipeVersions,
            bool notOptimized = false
        )
        {
            // Both preparation steps run on every call, one after the other, each awaited before
            // the next starts, so price rows are built only after the shared state has been
            // synchronized and the materials refreshed.
            await _multiblendSharedState.SyncDataForOptimization();
            await _materialsHelper.RefreshMaterials();

            // All filter and option arguments pass through unchanged, including notOptimized and
            // the language id; the returned list already holds this class's Row objects.
            return await _priceRowFactory.CreatePriceRows(
                selectedRecipeIds,
                selectedPriceListIds,
                dimensionIds,
                forecastListId,
                calculateActiveProductPrices,
                dataLanguageId,
                useRecipeVersions,
                notOptimized
            );
        }

        /// <summary>
        /// A fresh list is built on each call, so appending the optional column never affects a
        /// sheet built by an earlier or later call.
        /// </summary>
        private static List<NorrorelSpreadsheetColumn> CreateColumns(bool useRecipeVersions)
        {
            var spreadsheetColumns = new List<NorrorelSpreadsheetColumn>()
            {
                new("PricelistCode", "Price list code", typeof(string), 0),
                new("PricelistDescription", "Price list description", typeof(string), 0),
                new("PricelistExtendedDescription", "Price list extended description ", typeof(string), 0),
                new("PricelistCustomerDescription", "Price list customer description", typeof(string), 0),
                new("RecipeCode", "Recipe code", typeof(string), 0),
                new("RecipeDescription", "Recipe description", typeof(string), 0),
                new("RecipeExtendedDescription", "Recipe extended description", typeof(string), 0),
                new("RecipeCustomerDescription", "Recipe customer description", typeof(string), 0),
                new("RecipeSiteDescription", "Recipe site description", typeof(string), 0),
                new("RecipeVersion", "Recipe version", typeof(int), 0),
                new("RecipePrice", "Recipe price", typeof(double), 0),
                new("ActiveProductPrice", "Active product price", typeof(double), 0),
                new("ArticleCode", "Article code", typeof(string), 0),
                new("ArticleDescription", "Article description", typeof(string), 0),
                new("Forecast", "Forecast", typeof(double), 0),
                new("DimensionCode", "Dimension code", typeof(string), 0),
                new("DimensionDescription", "Dimension description", typeof(string), 0)
            };

            // The version information column goes last so that it lines up with the cell ToDataRow
            // appends under the same flag.
            if (useRecipeVersions)
            {
                spreadsheetColumns.Add(new NorrorelSpreadsheetColumn("RecipeVersionInformation", "Recipe version information", typeof(string), 0));
            }

            return spreadsheetColumns;
        }

        public class Row
        {
            public string? PricelistCode { get; set; }
            public string? PricelistDescription { get; set; }
            public string? PricelistExtendedDescription { get; set; }
            public string? PricelistCustomerDescription { get; set; }
            public string? RecipeCode { get; set; }
            public string? RecipeDescription { get; set; }
            public string? RecipeExtendedDescription { get; set; }
            public string? RecipeCustomerDescription { get; set; }
            public string? RecipeSiteDescription { get; set; }
            public int? RecipeVersion { get; set; }
            public double? RecipePrice { get; set; }
            public double? ActiveProductPrice { get; set; }
            public string? ArticleCode { get; set; }
            public string? ArticleDescription { get; set; }
            public double? Forecast { get; set; }
            public string? DimensionCode { get; set; }
            public string? DimensionDescription { get; set; }
            public string? RecipeVersionInformation { get; set; }

            /// <summary>
            /// The first seventeen cells follow the fixed column order; e.g. with useRecipeVersions
            /// false, RecipeVersionInformation is left out even if it was set, giving 17 cells
            /// instead of 18.
            /// </summary>
            public object[] ToDataRow(bool useRecipeVersions)
            {
                var data = new List<object?>
                {
                    PricelistCode, PricelistDescription, PricelistExtendedDescription, PricelistCustomerDescription,
                    RecipeCode, RecipeDescription, RecipeExtendedDescription, RecipeCustomerDescription, RecipeSiteDescription,
                    RecipeVersion, RecipePrice, ActiveProductPrice,
                    ArticleCode, ArticleDescription, Forecast,
                    DimensionCode, DimensionDescription
                };

                if (useRecipeVersions)
                {
                    data.Add(RecipeVersionInformation);
                }

                return data.ToArray();
            }
        }
    }
}
