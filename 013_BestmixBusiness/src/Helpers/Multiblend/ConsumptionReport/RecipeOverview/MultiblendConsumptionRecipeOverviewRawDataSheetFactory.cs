/*
 * Produces the "Raw data – Recipe overview" worksheet of the multiblend consumption report for a
 * set of selected recipes. The constructor creates a recipe overview row factory over the same
 * multiblend, shared state and business services. Create asks that factory for the rows and builds
 * the columns afterwards. The columns are a fixed base list plus an animal type column whose
 * header depends on whether the company has the Food feature. Row.ToDataRow emits the cells in
 * that same order, with the animal type last.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Reporting;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RecipeOverview
{
    public class MultiblendConsumptionRecipeOverviewRawDataSheetFactory
    {
        private const string Title = "Raw data – Recipe overview";

        /// <summary>
        /// Kept so that the shared state instance given to the row factory in the constructor is
        /// passed to it again on each CreateRecipeOverviewRows call.
        /// </summary>
        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        private readonly MultiblendConsumptionRecipeOverviewRowFactory _recipeOverviewRowFactory;
        private readonly IBestmixSharedBusinessServices _businessServices;

        public MultiblendConsumptionRecipeOverviewRawDataSheetFactory(
            RecipeMultiblend multiblend,
            RecipeMultiblendSharedState multiblendSharedState,
            IBestmixSharedBusinessServices businessServices
        )
        {
            _multiblendSharedState = multiblendSharedState;
            _recipeOverviewRowFactory = new MultiblendConsumptionRecipeOverviewRowFactory(multiblend, multiblendSharedState, businessServices);
            _businessServices = businessServices;
        }

        /// <summary>
        /// Rows are created before the columns, and the header label is read from the current
        /// permissions on every call rather than being stored.
        /// </summary>
        public async Task<NorrorelSpreadsheetSheet> Create(IReadOnlyCollection<int> selectedRecipes, int reportLanguageId)
        {
            var rows = await CreateRows(selectedRecipes, reportLanguageId);
            var sheet = new NorrorelSpreadsheetSheet(Title, BuildColumns());

            sheet.AddRows(rows, r => r.ToDataRow());
            return sheet;
        }

        /// <summary>
        /// The report language id is passed on as the data language for row text; the row factory
        /// returns this class's Row objects, so no mapping is needed here.
        /// </summary>
        private async Task<List<Row>> CreateRows(IReadOnlyCollection<int> selectedRecipes, int dataLanguageId)
        {
            var rows = await _recipeOverviewRowFactory.CreateRecipeOverviewRows(
                selectedRecipes,
                dataLanguageId,
                _multiblendSharedState
            );

            return rows;
        }

        private List<NorrorelSpreadsheetColumn> BuildColumns()
        {
            bool isFoodCompany = _businessServices.Context.Permissions.HasFeature(BestmixFeature.Food);
            // Food companies get "Product group" as the header and all others get "Animal type";
            // only the label changes, while the column key stays AnimalType.
            string animalTypeLabel = isFoodCompany ? "Product group" : "Animal type";

            // The spread copies BaseColumns into a new list, so adding the extra column below
            // leaves the shared static list unchanged; appending to BaseColumns directly would add
            // one more AnimalType column on every call.
            List<NorrorelSpreadsheetColumn> columns = [.. BaseColumns];

            columns.Add(new NorrorelSpreadsheetColumn("AnimalType", animalTypeLabel, typeof(string), 0));

            return columns;
        }

        /// <summary>
        /// Shared by all instances and never changed; its nineteen entries must match the first
        /// nineteen cells of Row.ToDataRow, in order.
        /// </summary>
        private static readonly List<NorrorelSpreadsheetColumn> BaseColumns =
        [
            new("Status", "Status", typeof(string), 0),
            new("Code", "Code", typeof(string), 0),
            new("Description", "Description", typeof(string), 0),
            new("ExtendedDescription", "Extended description", typeof(string), 0),
            new("Site", "Site", typeof(string), 0),
            new("Customer", "Customer", typeof(string), 0),
            new("Version", "Version", typeof(int), 0),
            new("Type", "Type", typeof(string), 0),
            new("Forecast", "Forecast", typeof(double), 0),
            new("MbPrice", "MB price", typeof(double), 0),
            new("SbPrice", "SB price", typeof(double), 0),
            new("MbSb", "MB - SB", typeof(double), 0),
            new("Sequence", "Sequence", typeof(int), 0),
            new("ProductPrice", "Product price", typeof(double), 0),
            new("MbProd", "MB – Prod", typeof(double), 0),
            new("ProductCreatedOn", "Product created on", typeof(string), 0),
            new("ArticleCode", "Article code", typeof(string), 0),
            new("ArticleDescription", "Article description", typeof(string), 0),
            new("DimensionDescription", "Dimension description", typeof(string), 0),
        ];

        public class Row
        {
            public string? Status { get; set; }
            public string? Code { get; set; }
            public string? Description { get; set; }
            public string? ExtendedDescription { get; set; }
            public string? Site { get; set; }
            public string? Customer { get; set; }
            public string? AnimalType { get; set; }
            public int? Version { get; set; }
            public string? Type { get; set; }
            public double? Forecast { get; set; }
            public double? MbPrice { get; set; }
            public double? SbPrice { get; set; }
            public double? MbSb { get; set; }
            public int? Sequence { get; set; }
            public double? ProductPrice { get; set; }
            public double? MbProd { get; set; }
            public string? ProductCreatedOn { get; set; }
            public string? ArticleCode { get; set; }
            public string? ArticleDescription { get; set; }
            public string? DimensionDescription { get; set; }

            /// <summary>
            /// AnimalType is declared near the top of the class but placed last here, because
            /// BuildColumns appends its column after the base columns; the result always has twenty
            /// cells.
            /// </summary>
            public object[] ToDataRow()
            {
                var cells = new List<object?>
                {
                    Status, Code, Description, ExtendedDescription, Site, Customer,
                    Version, Type, Forecast, MbPrice, SbPrice, MbSb, Sequence,
                    ProductPrice, MbProd, ProductCreatedOn, ArticleCode, ArticleDescription, DimensionDescription,
                    AnimalType
                };

                return cells.ToArray();
            }
        }
    }
}
