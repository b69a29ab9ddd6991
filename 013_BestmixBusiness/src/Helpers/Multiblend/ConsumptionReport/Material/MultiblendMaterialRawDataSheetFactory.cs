/*
 * Builds the "Raw data – Material" sheet of a multiblend consumption report. The constructor
 * creates a MultiblendMaterialRowFactory from the multiblend, its shared state and the business
 * services. Create asks that factory for material rows and places them on a new sheet that uses
 * the fixed column set. Each Row reaches the sheet as a plain object array from ToDataRow. That
 * array carries no names, so its order must stay in step with the Columns list.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.Material
{
    public class MultiblendMaterialRawDataSheetFactory
    {
        private const string Title = "Raw data – Material";

        /// <summary>
        /// One static column set is shared by every sheet this factory builds. Its 21 entries match
        /// the 21 values from Row.ToDataRow by position only. Adding, removing or reordering a
        /// column therefore needs the same change in ToDataRow, or values land under the wrong
        /// header.
        /// </summary>
        private static readonly List<NorrorelSpreadsheetColumn> Columns =
        [
            new NorrorelSpreadsheetColumn("MaterialCode", "Material code", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialDescription", "Material description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialCustomerDescription", "Material customer description", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialSiteDescription", "Material site description", typeof(string)),
            new NorrorelSpreadsheetColumn("Site", "Site", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialVersion", "Material version", typeof(int)),
            new NorrorelSpreadsheetColumn("DimensionDescription", "Dimension description", typeof(string)),
            new NorrorelSpreadsheetColumn("ConsumptionType", "Consumption type", typeof(string)),
            new NorrorelSpreadsheetColumn("Price", "Price", typeof(double)),
            new NorrorelSpreadsheetColumn("Consumption", "Consumption", typeof(double)),
            new NorrorelSpreadsheetColumn("ProductConsumption", "Product consumption", typeof(double)),
            new NorrorelSpreadsheetColumn("Minimum", "Minimum", typeof(double)),
            new NorrorelSpreadsheetColumn("Maximum", "Maximum", typeof(double)),
            new NorrorelSpreadsheetColumn("CostUnit", "Cost/unit", typeof(double)),
            new NorrorelSpreadsheetColumn("From", "From", typeof(double)),
            new NorrorelSpreadsheetColumn("Till", "Till", typeof(double)),
            new NorrorelSpreadsheetColumn("LowerPrice", "Lower price", typeof(double)),
            new NorrorelSpreadsheetColumn("UpperPrice", "Upper price", typeof(double)),
            new NorrorelSpreadsheetColumn("MaterialArticleCode", "Material article code", typeof(string)),
            new NorrorelSpreadsheetColumn("MaterialArticleDescription", "Material article description", typeof(string)),
            new NorrorelSpreadsheetColumn("ConsumptionPrice", "Consumption*price", typeof(double))
        ];

        private readonly RecipeMultiblendSharedState _multiblendSharedState;
        private readonly MultiblendMaterialRowFactory _materialRowFactory;

        public MultiblendMaterialRawDataSheetFactory(
            RecipeMultiblend multiblend,
            RecipeMultiblendSharedState multiblendSharedState,
            SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices)
        {
            _multiblendSharedState = multiblendSharedState;
            // The row factory is created once here and reused by every call to Create, so all
            // sheets from this instance draw on the same multiblend and shared state.
            _materialRowFactory = new MultiblendMaterialRowFactory(multiblend, multiblendSharedState, businessServices);
        }

        /// <summary>
        /// The rows are awaited before the sheet is created, and each call builds a fresh sheet.
        /// isMarketConsumption and reportLanguageId only pass through to the row factory, which
        /// decides what they change.
        /// </summary>
        public async Task<NorrorelSpreadsheetSheet> Create(bool isMarketConsumption, int reportLanguageId)
        {
            var rows = await _materialRowFactory.CreateMaterialRows(isMarketConsumption, reportLanguageId);

            var sheet = new NorrorelSpreadsheetSheet(Title, Columns);
            // Each row is turned into an object array by ToDataRow, whose values line up with
            // Columns.
            sheet.AddRows(rows, r => r.ToDataRow());
            return sheet;
        }

        /// <summary>
        /// One line of the material sheet. Every property can be set except ConsumptionPrice, which
        /// is derived on each read.
        /// </summary>
        public class Row
        {
            public string MaterialCode { get; set; }
            public string MaterialDescription { get; set; }
            public string MaterialCustomerDescription { get; set; }
            public string MaterialSiteDescription { get; set; }
            public string Site { get; set; }
            public int? MaterialVersion { get; set; }
            public string DimensionDescription { get; set; }
            public string ConsumptionType { get; set; }
            public double? Price { get; set; }
            public double? Consumption { get; set; }
            public double? ProductConsumption { get; set; }
            public double? Minimum { get; set; }
            public double? Maximum { get; set; }
            public double? CostUnit { get; set; }
            public double? From { get; set; }
            public double? Till { get; set; }
            public double? LowerPrice { get; set; }
            public double? UpperPrice { get; set; }
            public string MaterialArticleCode { get; set; }
            public string MaterialArticleDescription { get; set; }
            /// <summary>
            /// Nullable multiplication: Consumption 2.5 and Price 4.0 give 10.0. If either value is
            /// null, the result is null, and null goes into the data row.
            /// </summary>
            public double? ConsumptionPrice => Consumption * Price;

            /// <summary>
            /// Returns 21 values in the exact order of Columns. For example, MaterialVersion sits
            /// sixth to match the int column, and ConsumptionPrice comes last.
            /// </summary>
            public object[] ToDataRow() =>
            [
                MaterialCode, MaterialDescription, MaterialCustomerDescription, MaterialSiteDescription, Site, MaterialVersion,
                DimensionDescription, ConsumptionType, Price, Consumption, ProductConsumption,
                Minimum, Maximum, CostUnit, From, Till, LowerPrice, UpperPrice,
                MaterialArticleCode, MaterialArticleDescription, ConsumptionPrice
            ];
        }
    }
}
