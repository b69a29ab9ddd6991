/*
 * Builds the "Raw data" sheet of a multiblend consumption report, whose rows pair recipe fields
 * with material and article fields. Create first gathers rows through CreateRows. CreateRows
 * awaits a sync on the shared multiblend state and a material refresh, then hands off to either
 * the composition or the consolidated composition row factory, chosen by a flag. The column list
 * is built on each call, and the last header depends on whether the Food feature is enabled. Both
 * row factories and the materials helper are created in the constructor from the same multiblend,
 * shared state and business services.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RawData
{
    public class MultiblendConsumptionRawDataSheetFactory
    {
        private const string Title = "Raw data";

        /// <summary>
        /// These are the first 19 columns of every sheet, and BuildColumns appends a twentieth.
        /// Row.ToDataRow must list its values in this order, followed by AnimalType, because the
        /// values are matched by position.
        /// </summary>
        private static readonly List<NorrorelSpreadsheetColumn> BaseColumns =
        [
            new NorrorelSpreadsheetColumn("RecipeCode", "Recipe code", typeof(string)),
            new NorrorelSpreadsheetColumn("RecipeDescription", "Recipe description", typeof(string)),
            new NorrorelSpreadsheetColumn("RecipeCustomer", "Recipe customer", typeof(string)),
            new NorrorelSpreadsheetColumn("RecipeSite", "Recipe site", typeof(string)),
            new NorrorelSpreadsheetColumn("RecipeForecastValue", "Recipe forecast value", typeof(double)),
            new NorrorelSpreadsheetColumn("MaterialCode", "Material code", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialDescription", "Material description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialCustomerDescription", "Material customer description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialSiteDescription", "Material site description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialVersion", "Material version", typeof(int)),
            new NorrorelSpreadsheetColumn("MaterialWeight", "Material weight", typeof(double)),
            new NorrorelSpreadsheetColumn("MaterialPercentage", "Material percentage", typeof(double)),
            new NorrorelSpreadsheetColumn("DimensionDescription", "Dimension description", typeof(string)),
            new NorrorelSpreadsheetColumn("Consumption", "Consumption", typeof(double)),
            new NorrorelSpreadsheetColumn("ProductConsumption", "Product consumption", typeof(double)),
            new NorrorelSpreadsheetColumn("ArticleCode", "Article code", typeof(string)),
            new NorrorelSpreadsheetColumn("ArticleDescription", "Article description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialArticleCode", "Material article code", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialArticleDescription", "Material article description", typeof(string))
        ];

        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        private readonly MultiblendConsumptionCompositionRowFactory _compositionRowFactory;
        /// <summary>
        /// Both row factories are always constructed, but each Create call uses only one of them,
        /// picked by isConsolidatedComposition.
        /// </summary>
        private readonly MultiblendConsumptionConsolidatedCompositionRowFactory _consolidatedCompositionRowFactory;
        private readonly RecipeMultiblendMaterialsHelper _materialsHelper;
        /// <summary>
        /// Kept for the feature check in BuildColumns.
        /// </summary>
        private readonly SharedFunctionExecutors.IBestmixSharedBusinessServices _businessServices;

        public MultiblendConsumptionRawDataSheetFactory(
            RecipeMultiblend multiblend,
            RecipeMultiblendSharedState multiblendSharedState,
            SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices)
        {
            _multiblendSharedState = multiblendSharedState;
            _compositionRowFactory = new MultiblendConsumptionCompositionRowFactory(multiblend, multiblendSharedState, businessServices);
            _consolidatedCompositionRowFactory = new MultiblendConsumptionConsolidatedCompositionRowFactory(multiblend, multiblendSharedState, businessServices);
            _materialsHelper = new RecipeMultiblendMaterialsHelper(businessServices, multiblendSharedState, multiblend);
            _businessServices = businessServices;
        }

        /// <summary>
        /// Rows are produced before the sheet exists, so the preparation in CreateRows runs again
        /// on every call. reportLanguageId reaches the row factories under the name dataLanguageId.
        /// </summary>
        public async Task<NorrorelSpreadsheetSheet> Create(
            IReadOnlyCollection<int> selectedRecipes,
            bool calculateConsumptionActiveProduct,
            bool isConsolidatedComposition,
            int reportLanguageId)
        {
            var rows = await CreateRows(selectedRecipes, calculateConsumptionActiveProduct, isConsolidatedComposition, reportLanguageId);

            var sheet = new NorrorelSpreadsheetSheet(Title, BuildColumns());
            sheet.AddRows(rows, r => r.ToDataRow());
            return sheet;
        }

        private async Task<List<Row>> CreateRows(
            IReadOnlyCollection<int> selectedRecipes,
            bool calculateConsumptionActiveProduct,
            bool isConsolidatedComposition,
            int dataLanguageId)
        {
            // The sync and the material refresh are awaited one after the other, and both finish
            // before either row factory runs. This way the rows are built only after the shared
            // state and materials helper that the factories were given have been prepared.
            await _multiblendSharedState.SyncDataForOptimization();
            await _materialsHelper.RefreshMaterials();

            // false selects the per-composition rows and true the consolidated ones.
            // selectedRecipes and calculateConsumptionActiveProduct go unchanged to whichever
            // factory runs.
            if (!isConsolidatedComposition)
            {
                return await _compositionRowFactory.CreateCompositionRows(selectedRecipes, calculateConsumptionActiveProduct, dataLanguageId);
            }

            return await _consolidatedCompositionRowFactory.CreateConsolidatedCompositionRows(selectedRecipes, calculateConsumptionActiveProduct, dataLanguageId);
        }

        /// <summary>
        /// The permission check runs on each call rather than being cached, so the header follows
        /// the current context. A new list is spread from BaseColumns, so the static list itself is
        /// never altered.
        /// </summary>
        private List<NorrorelSpreadsheetColumn> BuildColumns()
        {
            // The Bestmix feature value is cast to the framework's feature enum so that HasFeature
            // can accept it.
            var isFoodProduct = _businessServices.Context.Permissions.HasFeature((Norrorel.Framework.NorrorelEnums.NorrorelFeature)Bestmix.Domain.NorrorelEnums.BestmixFeature.Food);

            List<NorrorelSpreadsheetColumn> columns =
            [
                .. BaseColumns,
                new NorrorelSpreadsheetColumn("AnimalType", isFoodProduct ? "Product group" : "Animal type", typeof(string))
            ];

            return columns;
        }

        /// <summary>
        /// One line of the raw data sheet. The numeric properties are nullable, so a missing value
        /// travels into the data row as null.
        /// </summary>
        public class Row
        {
            public string RecipeCode { get; set; }
            public string RecipeDescription { get; set; }
            public string RecipeCustomer { get; set; }
            public string RecipeSite { get; set; }
            public double? RecipeForecastValue { get; set; }
            public string MaterialCode { get; set; }
            public string MaterialDescription { get; set; }
            public string MaterialCustomerDescription { get; set; }
            public string MaterialSiteDescription { get; set; }
            public int? MaterialVersion { get; set; }
            public double? MaterialWeight { get; set; }
            public double? MaterialPercentage { get; set; }
            public string DimensionDescription { get; set; }
            public double? Consumption { get; set; }
            public double? ProductConsumption { get; set; }
            public string ArticleCode { get; set; }
            public string ArticleDescription { get; set; }
            public string MaterialArticleCode { get; set; }
            public string MaterialArticleDescription { get; set; }
            public string AnimalType { get; set; }

            /// <summary>
            /// Returns 20 values: the 19 in BaseColumns order, then AnimalType for the column that
            /// BuildColumns appends.
            /// </summary>
            public object[] ToDataRow() =>
            [
                RecipeCode, RecipeDescription, RecipeCustomer, RecipeSite, RecipeForecastValue,
                MaterialCode, MaterialDescription, MaterialCustomerDescription, MaterialSiteDescription,
                MaterialVersion, MaterialWeight, MaterialPercentage, DimensionDescription,
                Consumption, ProductConsumption, ArticleCode, ArticleDescription,
                MaterialArticleCode, MaterialArticleDescription, AnimalType
            ];
        }
    }
}
