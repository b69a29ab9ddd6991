/*
 * Builds the product-specific sheets of a compare preview. For each sheet there is a DataTable
 * schema, a caption list and a generator that turns server-computed compare rows into positional
 * object arrays. The schema, captions and generator of one sheet add their fields in the same
 * order. Article fields appear in each only when the inherited _useArticles flag is set, so the
 * three must change together. Generators look up ids in the API client's list object cache and
 * render texts in _selectedDataLanguageId. AddCombinedRows then merges the filled sheet tables
 * into one combined table, tagging each row with a ReportType.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare
{
    /// <summary>
    /// Specialises the shared recipe-base compare preview for products. SharedProductCompare is the
    /// shared compare state passed to the base constructor. ListProduct is the cached type every
    /// generator below resolves FormulaId into. The third type argument is the compare-rows
    /// argument that each Generate method receives.
    /// </summary>
    public class ProductComparePreviewHelper : RecipeBaseComparePreviewHelper<SharedProductCompare, ListProduct, CalculateRecipeBaseCompareReportRowsArg>
    {
        /// <summary>
        /// Selects the product variant of the compare-rows API function. Everything else in this
        /// class only shapes the schema, the captions and the values of the rows.
        /// </summary>
        protected override NorrorelApiFunction CalculateCompareReportRowsFuntion => ApiFunction.CalculateProductCompareReportRows;

        /// <summary>
        /// Fixed English sheet titles for the product compare preview. Unlike cell texts, they are
        /// not rendered in the selected data language.
        /// </summary>
        public override string CompositionSheetTitle => "Product composition";
        public override string ConsolidatedCompositionSheetTitle => "Product consolidated composition";
        public override string QualitySheetTitle => "Product quality";
        public override string PricesSheetTitle => "Product prices";
        public override string AllergensSheetTitle => "Product allergens";
        public override string ClaimsSheetTitle => "Product claims";
        public override string ExternalSumSheetTitle => "External sum";
        public override string ExternalRatioSheetTitle => "External ratio";
        public override string ExternalCombinationSheetTitle => "External combination";
        public override string DeclarationSheetTitle => "Declaration";

        /// <summary>
        /// Adds no state of its own; the view model and the shared product compare go straight to
        /// the base class.
        /// </summary>
        public ProductComparePreviewHelper(ViewModelBase viewModelBase, SharedProductCompare sharedProductCompare) : base(viewModelBase, sharedProductCompare)
        {
        }

        /// <summary>
        /// Adds the five leading product columns that every source table here starts with. Only
        /// ProductVersion is typed (int); the other four columns default to string.
        /// </summary>
        protected override void AddMainEntityColumns(DataTable sourceTable)
        {
            sourceTable.Columns.Add("ProductCode");
            sourceTable.Columns.Add("ProductDescription");
            sourceTable.Columns.Add("ProductSite");
            sourceTable.Columns.Add("ProductCustomer");
            sourceTable.Columns.Add("ProductVersion", typeof(int));
        }

        /// <summary>
        /// Adds one caption for each column of AddMainEntityColumns, in the same order, so captions
        /// line up with columns by position.
        /// </summary>
        protected override void AddMainEntityColumnCaptions(List<string> columnCaptions)
        {
            columnCaptions.Add("Product code");
            columnCaptions.Add("Product description");
            columnCaptions.Add("Product site");
            columnCaptions.Add("Product customer");
            columnCaptions.Add("Product version");
        }

        /// <summary>
        /// Copies the product fields from a filled sheet row into a combined-table row by column
        /// name, not by position. This works for every source table in this class because each one
        /// gets both the five main columns and the eight extra columns. Removing either group from
        /// a sheet would make the indexer throw here.
        /// </summary>
        protected override void MainEntityColumnCombinedData(DataRow newRow, DataRow row)
        {
            newRow["ProductCode"] = row["ProductCode"];
            newRow["ProductDescription"] = row["ProductDescription"];
            newRow["ProductSite"] = row["ProductSite"];
            newRow["ProductCustomer"] = row["ProductCustomer"];
            newRow["ProductVersion"] = row["ProductVersion"];
            // These eight fields are the ones added by AddMainEntityExtraColumns. The main columns
            // above are always at the start of a source table, but the place of this group varies
            // from sheet to sheet.
            newRow["ProductAnimalType"] = row["ProductAnimalType"];
            newRow["ProductFolder"] = row["ProductFolder"];
            newRow["ProductValidFrom"] = row["ProductValidFrom"];
            newRow["ProductValidTill"] = row["ProductValidTill"];
            newRow["ProductActive"] = row["ProductActive"];
            newRow["ProductCommunicationStatus"] = row["ProductCommunicationStatus"];
            newRow["ProductCreatedOn"] = row["ProductCreatedOn"];
            newRow["ProductCreatedBy"] = row["ProductCreatedBy"];
        }

        /// <summary>
        /// Adds the captions for the eight columns of AddMainEntityExtraColumns, in the same order.
        /// Callers place this call where the matching schema method places those columns.
        /// </summary>
        private void AddMainEntityExtraCaptions(List<string> columnCaptions)
        {
            // The column underneath is always ProductAnimalType and is always filled from
            // formula.AnimalType. Only its caption changes to "product group" when the inherited
            // _hasFoodFeature flag is set.
            columnCaptions.Add(_hasFoodFeature ? "Product product group" : "Product animal type");
            columnCaptions.Add("Product folder");
            columnCaptions.Add("Product valid from");
            columnCaptions.Add("Product valid till");
            columnCaptions.Add("Product active");
            columnCaptions.Add("Product communication status");
            columnCaptions.Add("Product created on");
            columnCaptions.Add("Product created by");
        }

        /// <summary>
        /// Adds the eight extra product columns. Only ProductActive is typed (bool, filled from
        /// formula.ActiveVersion). The valid-from, valid-till and created-on dates stay untyped
        /// string columns.
        /// </summary>
        private void AddMainEntityExtraColumns(DataTable sourceTable)
        {
            sourceTable.Columns.Add("ProductAnimalType");
            sourceTable.Columns.Add("ProductFolder");
            sourceTable.Columns.Add("ProductValidFrom");
            sourceTable.Columns.Add("ProductValidTill");
            sourceTable.Columns.Add("ProductActive", typeof(bool));
            sourceTable.Columns.Add("ProductCommunicationStatus");
            sourceTable.Columns.Add("ProductCreatedOn");
            sourceTable.Columns.Add("ProductCreatedBy");
        }

        /// <summary>
        /// Schema of the composition sheet: one row per product and material pair.
        /// GenerateCompositionRows fills it positionally and AddCompositionColumnCaptions captions
        /// it, so all three must keep this column order.
        /// </summary>
        protected override DataTable AddCompositionSourceTable()
        {
            var sourceTable = new DataTable("ProductComposition");

            AddMainEntityColumns(sourceTable);
            sourceTable.Columns.Add("MaterialCode");
            sourceTable.Columns.Add("MaterialDescription");
            sourceTable.Columns.Add("MaterialSite");
            sourceTable.Columns.Add("MaterialCustomer");
            sourceTable.Columns.Add("MaterialVersion", typeof(int));
            // Percentage, IngoingWeight and Batch are the three amount columns. AddCombinedRows
            // reuses their combined-table counterparts to carry the values of quality, price and
            // allergen rows.
            sourceTable.Columns.Add("Percentage", typeof(double));
            sourceTable.Columns.Add("IngoingWeight", typeof(double));
            sourceTable.Columns.Add("Batch", typeof(double));
            sourceTable.Columns.Add("MaterialExtendedDescription");
            sourceTable.Columns.Add("MaterialPrice", typeof(double));
            sourceTable.Columns.Add("MaterialHistoricalPrice", typeof(double));

            // With articles on, four columns sit between the material fields and the extra product
            // fields. The flags request the product article and the material article, and
            // AddCombinedRows reads them as ArticleCode, ArticleDescription, MaterialArticleCode
            // and MaterialArticleDescription.
            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("InclusionRate", typeof(double));
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));

            return sourceTable;
        }

        /// <summary>
        /// Schema of the quality sheet: one row per product and nutrient. Only the product article
        /// pair is added here, because quality rows carry no material.
        /// </summary>
        protected override DataTable AddQualitySourceTable()
        {
            var sourceTable = new DataTable("ProductQuality");

            AddMainEntityColumns(sourceTable);
            sourceTable.Columns.Add("NutrientCode");
            sourceTable.Columns.Add("NutrientDescription");
            sourceTable.Columns.Add("Unit");
            sourceTable.Columns.Add("Type");
            sourceTable.Columns.Add("Value", typeof(double));
            sourceTable.Columns.Add("Target", typeof(double));

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            // Sequence and the two end-product values come before the extra product columns on
            // this sheet. The caption list and GenerateQualityRows use the same placement.
            sourceTable.Columns.Add("Sequence", typeof(int));
            sourceTable.Columns.Add("ValueOnEndProduct", typeof(double));
            sourceTable.Columns.Add("TargetOnEndProduct", typeof(double));
            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));
            sourceTable.Columns.Add("SwingMinimum", typeof(double));
            sourceTable.Columns.Add("SwingMaximum", typeof(double));
            sourceTable.Columns.Add("HistoricalValue", typeof(double));
            sourceTable.Columns.Add("AlternativeSiteValue", typeof(double));
            // AlternativeSiteDescription is the same for all rows of one report.
            // GenerateQualityRows fills it from a configuration setting, not from the compare row.
            sourceTable.Columns.Add("AlternativeSiteDescription");
            sourceTable.Columns.Add("InclusionRate", typeof(double));
            sourceTable.Columns.Add("VersionInformation");

            return sourceTable;
        }

        /// <summary>
        /// Schema of the external Sum constraint sheet. The Ratio and Combination sheets below
        /// share its layout up to VersionInformation and differ only in their constraint-specific
        /// tail.
        /// </summary>
        protected override DataTable AddExternalSumSourceTable()
        {
            var sourceTable = new DataTable("ProductExternalConstraintsSum");

            AddMainEntityColumns(sourceTable);

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("SumCode");
            sourceTable.Columns.Add("SumDescription");
            sourceTable.Columns.Add("SumExtendedDescription");
            sourceTable.Columns.Add("Percentage", typeof(double));
            sourceTable.Columns.Add("IngoingWeight", typeof(double));
            sourceTable.Columns.Add("Batch", typeof(double));
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));
            sourceTable.Columns.Add("Type");

            return sourceTable;
        }

        /// <summary>
        /// Schema of the external Ratio constraint sheet. Compared with Sum it has no Percentage or
        /// Batch column and keeps only IngoingWeight.
        /// </summary>
        protected override DataTable AddExternalRatioSourceTable()
        {
            var sourceTable = new DataTable("ProductExternalConstraintsRatio");

            AddMainEntityColumns(sourceTable);

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("RatioCode");
            sourceTable.Columns.Add("RatioDescription");
            sourceTable.Columns.Add("RatioExtendedDescription");
            sourceTable.Columns.Add("IngoingWeight", typeof(double));
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));
            sourceTable.Columns.Add("Type");

            return sourceTable;
        }

        /// <summary>
        /// Schema of the external Combination constraint sheet. It has IngredientsUsed instead of
        /// amounts and has no lower or upper limit or type column.
        /// </summary>
        protected override DataTable AddExternalCombinationSourceTable()
        {
            var sourceTable = new DataTable("ProductExternalConstraintsCombination");

            AddMainEntityColumns(sourceTable);

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("CombinationCode");
            sourceTable.Columns.Add("CombinationDescription");
            sourceTable.Columns.Add("CombinationExtendedDescription");
            sourceTable.Columns.Add("IngredientsUsed", typeof(int));
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));

            return sourceTable;
        }

        /// <summary>
        /// Schema of the declaration sheet. Unlike the other sheets, the article columns come after
        /// the extra product columns and VersionInformation. AddDeclarationColumnCaptions and
        /// GenerateDeclarationRows keep that placement.
        /// </summary>
        protected override DataTable AddDeclarationSourceTable()
        {
            var sourceTable = new DataTable("ProductDeclaration");

            AddMainEntityColumns(sourceTable);
            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("VersionInformation");

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            sourceTable.Columns.Add("LayoutComponent");
            sourceTable.Columns.Add("DeclarationIngredientDescription");
            sourceTable.Columns.Add("Value", typeof(double));
            sourceTable.Columns.Add("Target", typeof(double));
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("PercentRehydrated", typeof(double));
            sourceTable.Columns.Add("PercentNonWater", typeof(double));
            sourceTable.Columns.Add("NonWaterRehydratedMinimum", typeof(double));
            sourceTable.Columns.Add("NonWaterRehydratedMaximum", typeof(double));
            sourceTable.Columns.Add("PercentNonWaterValue", typeof(double));
            sourceTable.Columns.Add("NonWaterValueMinimum", typeof(double));
            sourceTable.Columns.Add("NonWaterValueMaximum", typeof(double));
            // Priority1 to Priority5 are five separate int columns. GenerateDeclarationRows fills
            // them from five separate row properties.
            sourceTable.Columns.Add("Priority1", typeof(int));
            sourceTable.Columns.Add("Priority2", typeof(int));
            sourceTable.Columns.Add("Priority3", typeof(int));
            sourceTable.Columns.Add("Priority4", typeof(int));
            sourceTable.Columns.Add("Priority5", typeof(int));

            return sourceTable;
        }

        /// <summary>
        /// Schema of the consolidated composition sheet. Its material part has no site, version or
        /// price columns, and extended description and customer come before the amounts. The table
        /// is unnamed, unlike the other sheets.
        /// </summary>
        protected override DataTable CreateConsolidatedCompositionSourceTable()
        {
            var sourceTable = new DataTable();

            AddMainEntityColumns(sourceTable);
            sourceTable.Columns.Add("MaterialCode");
            sourceTable.Columns.Add("MaterialDescription");
            sourceTable.Columns.Add("MaterialExtendedDescription");
            sourceTable.Columns.Add("MaterialCustomer");
            sourceTable.Columns.Add("Percentage", typeof(double));
            sourceTable.Columns.Add("IngoingWeight", typeof(double));
            sourceTable.Columns.Add("Batch", typeof(double));

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("InclusionRate", typeof(double));
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));

            return sourceTable;
        }

        /// <summary>
        /// Schema of the prices sheet: one row per product. It has the price and historical price
        /// and no material or nutrient part.
        /// </summary>
        protected override DataTable AddPricesSourceTable()
        {
            var sourceTable = new DataTable("ProductPrices");

            AddMainEntityColumns(sourceTable);
            sourceTable.Columns.Add("Price", typeof(double));
            sourceTable.Columns.Add("HistoricalPrice", typeof(double));

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("VersionInformation");

            return sourceTable;
        }

        /// <summary>
        /// Schema of the combined table: the union of the columns AddCombinedRows writes from every
        /// sheet. Code, Description and ExtendedDescription are generic and hold the material,
        /// nutrient, allergen or claim identifiers depending on ReportType. Columns that a given
        /// sheet does not map are left unset on that sheet's rows.
        /// </summary>
        protected override DataTable CreateCombinedSourceTable()
        {
            var sourceTable = new DataTable();

            AddMainEntityColumns(sourceTable);
            sourceTable.Columns.Add("Code");
            sourceTable.Columns.Add("Description");
            sourceTable.Columns.Add("ExtendedDescription");
            // The material site, version and price columns are set only from composition rows.
            // Consolidated composition rows give only the material customer.
            sourceTable.Columns.Add("MaterialSite");
            sourceTable.Columns.Add("MaterialCustomer");
            sourceTable.Columns.Add("MaterialVersion", typeof(int));
            sourceTable.Columns.Add("MaterialPrice", typeof(double));
            sourceTable.Columns.Add("Unit");
            sourceTable.Columns.Add("Type");
            // These three amount columns also receive the quality Value, the product Price and the
            // allergen status index. That lets every ReportType show a number in the same columns.
            sourceTable.Columns.Add("Percentage", typeof(double));
            sourceTable.Columns.Add("IngoingWeight", typeof(double));
            sourceTable.Columns.Add("Batch", typeof(double));

            // All four article columns are present because composition rows need the material
            // article. Quality, price and allergen rows fill only the product article pair.
            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            sourceTable.Columns.Add("Sequence", typeof(int));
            // ReportType holds the fixed label AddCombinedRows writes per source sheet
            // ("Composition", "Quality", "Price" and so on). It is what tells the rows apart in
            // the merged table.
            sourceTable.Columns.Add("ReportType");
            sourceTable.Columns.Add("ValueOnEndProduct", typeof(double));
            sourceTable.Columns.Add("TargetOnEndProduct", typeof(double));
            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("InclusionRate", typeof(double));
            sourceTable.Columns.Add("VersionInformation");
            sourceTable.Columns.Add("Minimum", typeof(double));
            sourceTable.Columns.Add("Maximum", typeof(double));
            sourceTable.Columns.Add("LowerLimit", typeof(double));
            sourceTable.Columns.Add("UpperLimit", typeof(double));
            // From IngredientsUsed to Priority5, the columns match the Combination and declaration
            // sheets. The shared AddExternalCombinationConstraints and AddDeclaration calls write
            // them.
            sourceTable.Columns.Add("IngredientsUsed", typeof(int));
            sourceTable.Columns.Add("LayoutComponent");
            sourceTable.Columns.Add("Target", typeof(double));
            sourceTable.Columns.Add("PercentRehydrated", typeof(double));
            sourceTable.Columns.Add("PercentNonWater", typeof(double));
            sourceTable.Columns.Add("NonWaterRehydratedMinimum", typeof(double));
            sourceTable.Columns.Add("NonWaterRehydratedMaximum", typeof(double));
            sourceTable.Columns.Add("PercentNonWaterValue", typeof(double));
            sourceTable.Columns.Add("NonWaterValueMinimum", typeof(double));
            sourceTable.Columns.Add("NonWaterValueMaximum", typeof(double));
            sourceTable.Columns.Add("Priority1", typeof(int));
            sourceTable.Columns.Add("Priority2", typeof(int));
            sourceTable.Columns.Add("Priority3", typeof(int));
            sourceTable.Columns.Add("Priority4", typeof(int));
            sourceTable.Columns.Add("Priority5", typeof(int));

            return sourceTable;
        }

        /// <summary>
        /// Captions for AddCompositionSourceTable, in the same order. A caption added or moved here
        /// must be matched there and in GenerateCompositionRows.
        /// </summary>
        protected override List<string> AddCompositionColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            columnCaptions.Add("Material code");
            columnCaptions.Add("Material description");
            columnCaptions.Add("Material site");
            columnCaptions.Add("Material customer");
            columnCaptions.Add("Material version");
            // "%" and "Ingoing weight (IW)" caption the Percentage and IngoingWeight columns.
            columnCaptions.Add("%");
            columnCaptions.Add("Ingoing weight (IW)");
            columnCaptions.Add("Batch");
            columnCaptions.Add("Material extended description");
            columnCaptions.Add("Material price");
            columnCaptions.Add("Material historical price");

            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            // Placed after the optional article captions, matching where AddCompositionSourceTable
            // adds the extra product columns.
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Inclusion rate");
            // Captions the VersionInformation column, which holds the product's version
            // information text.
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the external Sum sheet, following AddExternalSumSourceTable position by
        /// position. That includes the article pair directly after the main product captions.
        /// </summary>
        protected override List<string> AddExternalSumColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Sum code");
            columnCaptions.Add("Sum description");
            columnCaptions.Add("Sum extended description");
            columnCaptions.Add("%");
            columnCaptions.Add("Ingoing weight (IW)");
            columnCaptions.Add("Batch");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");
            columnCaptions.Add("Type");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the external Ratio sheet. IngoingWeight is the only amount caption, as in
        /// its schema.
        /// </summary>
        protected override List<string> AddExternalRatioColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Ratio code");
            columnCaptions.Add("Ratio description");
            columnCaptions.Add("Ratio extended description");
            columnCaptions.Add("Ingoing weight (IW)");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");
            columnCaptions.Add("Type");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the external Combination sheet, ending with the ingredients-used and
        /// min/max captions.
        /// </summary>
        protected override List<string> AddExternalCombinationColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Combination code");
            columnCaptions.Add("Combination description");
            columnCaptions.Add("Combination extended description");
            columnCaptions.Add("Ingredients used");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the declaration sheet. The article captions come after the extra product
        /// captions and the version-information caption, mirroring AddDeclarationSourceTable.
        /// </summary>
        protected override List<string> AddDeclarationColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Product version information");
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            columnCaptions.Add("Layout component");
            columnCaptions.Add("Declaration ingredient description");
            columnCaptions.Add("Value");
            columnCaptions.Add("Target");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("% rehydrated");
            columnCaptions.Add("% non-water");
            columnCaptions.Add("Non-water rehydrated minimum");
            columnCaptions.Add("Non-water rehydrated maximum");
            columnCaptions.Add("% non-water value");
            columnCaptions.Add("Non-water value minimum");
            columnCaptions.Add("Non-water value maximum");
            columnCaptions.Add("Priority 1");
            columnCaptions.Add("Priority 2");
            columnCaptions.Add("Priority 3");
            columnCaptions.Add("Priority 4");
            columnCaptions.Add("Priority 5");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the quality sheet. The article captions sit between Target and Sequence, as
        /// in AddQualitySourceTable.
        /// </summary>
        protected override List<string> AddQualityColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            columnCaptions.Add("Nutrient code");
            columnCaptions.Add("Nutrient description");
            columnCaptions.Add("Unit");
            columnCaptions.Add("Type");
            columnCaptions.Add("Value");
            columnCaptions.Add("Target");

            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }

            columnCaptions.Add("Sequence");
            columnCaptions.Add("Value on end product");
            columnCaptions.Add("Target on end product");
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");
            columnCaptions.Add("Swing minimum");
            columnCaptions.Add("Swing maximum");
            columnCaptions.Add("Historical value");
            // These two captions cover the alternative-site value and the alternative-site
            // description that GenerateQualityRows takes from configuration.
            columnCaptions.Add("Value (alternative site)");
            columnCaptions.Add("Alternative site");
            columnCaptions.Add("Inclusion rate");
            columnCaptions.Add("Product version information");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the consolidated composition sheet. They follow its reordered material
        /// part: code, description, extended description, customer, then the amounts.
        /// </summary>
        protected override List<string> CreateConsolidatedCompositionColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            columnCaptions.Add("Material code");
            columnCaptions.Add("Material description");
            columnCaptions.Add("Material extended description");
            columnCaptions.Add("Material customer");
            columnCaptions.Add("%");
            columnCaptions.Add("Ingoing weight (IW)");
            columnCaptions.Add("Batch");

            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Inclusion rate");
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");

            return columnCaptions;
        }

        /// <summary>
        /// Schema of the allergens sheet: one row per product and allergen. The status columns are
        /// untyped because they receive display texts, not enum names.
        /// </summary>
        protected override DataTable CreateAllergensSourceTable()
        {
            var sourceTable = new DataTable();

            AddMainEntityColumns(sourceTable);

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("AllergenCode");
            sourceTable.Columns.Add("AllergenDescription");
            sourceTable.Columns.Add("AllergenExtendedDescription");
            sourceTable.Columns.Add("CalculatedStatus");
            sourceTable.Columns.Add("DeclarationStatus");
            sourceTable.Columns.Add("Value", typeof(double));
            // MaxCCValue is typed double like Value. Both come unchanged from the compare row.
            sourceTable.Columns.Add("MaxCCValue", typeof(double));
            sourceTable.Columns.Add("AllergenUnit");
            sourceTable.Columns.Add("VersionInformation");

            return sourceTable;
        }

        /// <summary>
        /// Captions for the allergens sheet, in the same order as CreateAllergensSourceTable.
        /// </summary>
        protected override List<string> CreateAllergensColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Allergen code");
            columnCaptions.Add("Allergen description");
            columnCaptions.Add("Allergen extended description");
            columnCaptions.Add("Calculated status");
            columnCaptions.Add("Declaration status");
            columnCaptions.Add("Value");
            columnCaptions.Add("Max CC Value");
            columnCaptions.Add("Allergen unit");
            columnCaptions.Add("Product version information");

            return columnCaptions;
        }

        /// <summary>
        /// Schema of the claims sheet: one row per product and claim. Unlike allergens, it has only
        /// the two status columns and no value or unit columns.
        /// </summary>
        protected override DataTable CreateClaimsSourceTable()
        {
            var sourceTable = new DataTable();

            AddMainEntityColumns(sourceTable);

            if (_useArticles)
            {
                AddArticleColumns(sourceTable, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraColumns(sourceTable);
            sourceTable.Columns.Add("ClaimCode");
            sourceTable.Columns.Add("ClaimDescription");
            sourceTable.Columns.Add("ClaimExtendedDescription");
            sourceTable.Columns.Add("CalculatedStatus");
            sourceTable.Columns.Add("DeclarationStatus");
            sourceTable.Columns.Add("VersionInformation");

            return sourceTable;
        }

        /// <summary>
        /// Captions for the claims sheet, in the same order as CreateClaimsSourceTable.
        /// </summary>
        protected override List<string> CreateClaimsColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Claim code");
            columnCaptions.Add("Claim description");
            columnCaptions.Add("Claim extended description");
            columnCaptions.Add("Calculated status");
            columnCaptions.Add("Declaration status");
            columnCaptions.Add("Product version information");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the prices sheet. Price and historical price come directly after the main
        /// product captions.
        /// </summary>
        protected override List<string> AddPricesColumnCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            columnCaptions.Add("Price");
            columnCaptions.Add("Historical price");

            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription);
            }

            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Product version information");

            return columnCaptions;
        }

        /// <summary>
        /// Captions for the combined table, one for each column of CreateCombinedSourceTable, in
        /// the same order.
        /// </summary>
        protected override List<string> CreateCombinedCaptions()
        {
            var columnCaptions = new List<string>();

            AddMainEntityColumnCaptions(columnCaptions);
            columnCaptions.Add("Code");
            columnCaptions.Add("Description");
            columnCaptions.Add("Extended description");
            columnCaptions.Add("Material site");
            columnCaptions.Add("Material customer");
            columnCaptions.Add("Material version");
            columnCaptions.Add("Material price");
            columnCaptions.Add("Unit");
            columnCaptions.Add("Type");
            columnCaptions.Add("%");
            columnCaptions.Add("Ingoing weight (IW)");
            columnCaptions.Add("Batch");

            if (_useArticles)
            {
                AddArticleColumnCaptions(columnCaptions, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            columnCaptions.Add("Sequence");
            columnCaptions.Add("Report type");
            columnCaptions.Add("Value on end product");
            columnCaptions.Add("Target on end product");
            AddMainEntityExtraCaptions(columnCaptions);
            columnCaptions.Add("Inclusion rate");
            columnCaptions.Add("Product version information");
            columnCaptions.Add("Minimum");
            columnCaptions.Add("Maximum");
            columnCaptions.Add("Lower limit");
            columnCaptions.Add("Upper limit");
            columnCaptions.Add("Ingredients used");
            columnCaptions.Add("Layout component");
            columnCaptions.Add("Target");
            columnCaptions.Add("% rehydrated");
            columnCaptions.Add("% non-water");
            columnCaptions.Add("Non-water rehydrated minimum");
            columnCaptions.Add("Non-water rehydrated maximum");
            columnCaptions.Add("% non-water value");
            columnCaptions.Add("Non-water value minimum");
            columnCaptions.Add("Non-water value maximum");
            columnCaptions.Add("Priority 1");
            columnCaptions.Add("Priority 2");
            columnCaptions.Add("Priority 3");
            columnCaptions.Add("Priority 4");
            columnCaptions.Add("Priority 5");

            return columnCaptions;
        }

        /// <summary>
        /// Turns the composition compare rows into one object array per row. The values are
        /// appended in exactly the column order of AddCompositionSourceTable. The argument must be
        /// a CalculateFormulaCompareReportRowsArg, or the cast throws InvalidCastException.
        /// </summary>
        protected override List<object[]> GenerateCompositionRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            // Only the derived argument type exposes the composition rows. The generators for
            // consolidated composition, allergens, claims, externals and declaration read their
            // lists from the base argument without a cast.
            var relevanceList = ((CalculateFormulaCompareReportRowsArg) productCompareRows).ReportFormulaCompareCompositionRows;

            var rows = new List<object[]>();
            // One buffer list is reused for every row. ToArray copies its current contents into a
            // new array before Clear empties it, so stored rows are not affected by the reuse.
            var row = new List<object>();

            // The explicit element type in the foreach makes C# cast each list element. Any
            // element that is not a ReportProductCompareCompositionRow throws
            // InvalidCastException.
            foreach (ReportProductCompareCompositionRow relevanceInfo in relevanceList)
            {
                // FormulaId is resolved to the cached product. The code reads formula.Site and
                // formula.Customer without null checks, so products on this sheet need both.
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                // Materials can be of several domain types. The row's MaterialTypeName is resolved
                // to a list object type before the cache lookup. The result must implement
                // IMaterial, because material is then dereferenced without a null check.
                var material = _viewModelBase.ApiClient.ListObjectCache.Get(NorrorelDomainType.GetByName(relevanceInfo.MaterialTypeName).ListObjectType, relevanceInfo.MaterialId, true) as IMaterial;
                // Customer, site and article are optional capabilities of a material. A material
                // that lacks an interface yields null here instead of an exception.
                var customer = (material as IHasCustomer)?.Customer;
                var site = (material as IHasSite)?.Site;

                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Version);
                row.Add(material.Code);
                // An overlay description on the compare row takes precedence over the material's
                // own description in the selected data language.
                row.Add(relevanceInfo.OverlayDescription ?? material.Description.GetText(_selectedDataLanguageId));
                // A missing site gives a null cell, but a missing customer below gives an empty
                // string. Both keep the column count intact.
                row.Add(site != null ? site.Description.GetText(_selectedDataLanguageId) : null);
                row.Add(customer?.Description.GetText(_selectedDataLanguageId) ?? "");
                row.Add(relevanceInfo.MaterialVersion);
                row.Add(relevanceInfo.Percentage);
                row.Add(relevanceInfo.Weight);
                row.Add(relevanceInfo.Batch);
                row.Add(material.ExtendedDescription.GetText(_selectedDataLanguageId));

                // When prices are hidden, two nulls still fill the price slots. Leaving them out
                // would shift every later value one or two columns to the left.
                if (_viewModelBase.ShowPrices)
                {
                    row.Add(relevanceInfo.MaterialPrice);
                    row.Add(relevanceInfo.MaterialHistoricalPrice);
                }
                else
                {
                    row.Add(null);
                    row.Add(null);
                }

                if (_useArticles)
                {
                    // The four article values are the product article pair, then the material
                    // article pair. Either pair may be null when the product or material has no
                    // article.
                    var article = (material as IHasArticle)?.Article;

                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                    row.Add(article?.Code);
                    row.Add(article?.Description?.GetText(_selectedDataLanguageId));
                }
                // This starts the eight extra product values, in the order of
                // AddMainEntityExtraColumns. AnimalType fills the column whose caption may read
                // "product group".
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                // A blank folder description in the selected language falls back to the folder
                // code. For example, a folder whose description has no text in the chosen language
                // is shown by its code.
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                // ActiveVersion fills the bool ProductActive column.
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                // VisualInclusionRate and VersionInformation come from the product, not from the
                // compare row. They repeat on every row of the same product.
                row.Add(formula.VisualInclusionRate);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);
                row.Add(relevanceInfo.LowerLimit);
                row.Add(relevanceInfo.UpperLimit);

                // The snapshot is taken before Clear. Clearing first would store an empty array
                // for each row.
                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the consolidated composition rows in the column order of
        /// CreateConsolidatedCompositionSourceTable. Here every material is resolved as a
        /// ListIngredient.
        /// </summary>
        protected override List<object[]> GenerateConsolidatedCompositionRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = productCompareRows.ReportFormulaCompareConsolidatedCompositionRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            // Without a report language in the configuration this sheet yields an empty list, so
            // the sheet has no rows. The texts below still use _selectedDataLanguageId, not the
            // report language.
            if (!_configuration.Settings.ReportLanguageId.HasValue)
            {
                return rows;
            }

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                // Consolidated rows always refer to ingredients. The MaterialId is looked up
                // directly as a ListIngredient, with no type-name resolution as in the composition
                // generator.
                var ingredient = _viewModelBase.ApiClient.ListObjectCache.Get<ListIngredient>(relevanceInfo.MaterialId, true);

                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                // Site and customer are null-checked here, unlike in the composition generator. A
                // product without them gives null cells.
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Version);
                row.Add(ingredient.Code);
                row.Add(relevanceInfo.OverlayDescription ?? ingredient.Description.GetText(_selectedDataLanguageId));
                row.Add(ingredient.ExtendedDescription.GetText(_selectedDataLanguageId));
                // The ingredient's customer, however, is dereferenced without a null check.
                row.Add(ingredient.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add(relevanceInfo.Percentage);
                row.Add(relevanceInfo.Weight);
                row.Add(relevanceInfo.Batch);
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                    row.Add(ingredient.Article?.Code);
                    row.Add(ingredient.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(formula.VisualInclusionRate);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                // The limits come from the Consolidated properties of the row, but they land in
                // the same Minimum, Maximum, LowerLimit and UpperLimit columns used by
                // composition.
                row.Add(relevanceInfo.ConsolidatedMinimum);
                row.Add(relevanceInfo.ConsolidatedMaximum);
                row.Add(relevanceInfo.ConsolidatedLowerLimit);
                row.Add(relevanceInfo.ConsolidatedUpperLimit);

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the quality rows, one for each product and nutrient, in the column order of
        /// AddQualitySourceTable. Nutrient and unit ids are resolved through the cache for their
        /// code and description texts.
        /// </summary>
        protected override List<object[]> GenerateQualityRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            // The cast and the typed foreach below throw InvalidCastException if the argument or
            // its elements are not the product-compare quality types.
            var relevanceList = ((CalculateFormulaCompareReportRowsArg) productCompareRows).ReportFormulaCompareQualityRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (ReportProductCompareQualityRow relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                var nutrient = _viewModelBase.ApiClient.ListObjectCache.Get<ListNutrient>(relevanceInfo.NutrientId, true);
                var unit = _viewModelBase.ApiClient.ListObjectCache.Get<ListUnit>(relevanceInfo.UnitId, true);

                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Version);
                row.Add(nutrient.Code);
                row.Add(nutrient.Description.GetText(_selectedDataLanguageId));
                row.Add(unit.Description.GetText(_selectedDataLanguageId));
                // Type is taken as is from the row and goes into an untyped string column.
                row.Add(relevanceInfo.Type);
                row.Add(relevanceInfo.Value);
                row.Add(relevanceInfo.Target);
                // Only the product article pair is added, matching the two article columns of the
                // quality schema.
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(relevanceInfo.Sequence);
                row.Add(relevanceInfo.ValueOnEndProduct);
                row.Add(relevanceInfo.TargetOnEndProduct);
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);
                row.Add(relevanceInfo.LowerLimit);
                row.Add(relevanceInfo.UpperLimit);
                // The row's SwingMin and SwingMax fill the SwingMinimum and SwingMaximum columns.
                row.Add(relevanceInfo.SwingMin);
                row.Add(relevanceInfo.SwingMax);
                row.Add(relevanceInfo.HistoricalValue);
                row.Add(relevanceInfo.AlternativeSiteValue);

                // The alternative site comes from configuration, not from the row. Every row of
                // the report gets the same site description, and the site is looked up again for
                // each row.
                if (_configuration.Settings.CalculateAnalysisValuesForAlternativeSiteId.HasValue)
                {
                    var alternativeSite = _viewModelBase.ApiClient.ListObjectCache.Get<ListSite>(_configuration.Settings.CalculateAnalysisValuesForAlternativeSiteId.Value, true);
                    row.Add(alternativeSite.DescriptionOrNoDescription);
                }
                else
                {
                    // With no alternative site configured, the description cell is an empty string
                    // rather than null. The alternative-site value above is still copied from the
                    // row.
                    row.Add(string.Empty);
                }

                row.Add(formula.VisualInclusionRate);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds one price row per product in the column order of AddPricesSourceTable. The
        /// argument must be a CalculateFormulaCompareReportRowsArg and its elements
        /// ReportProductComparePriceRow, or the casts throw.
        /// </summary>
        protected override List<object[]> GeneratePricesRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = ((CalculateFormulaCompareReportRowsArg) productCompareRows).ReportFormulaComparePricesRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (ReportProductComparePriceRow relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Version);
                // As in composition, hidden prices still take two null slots so the following
                // columns keep their positions.
                if (_viewModelBase.ShowPrices)
                {
                    row.Add(relevanceInfo.Price);
                    row.Add(relevanceInfo.HistoricalPrice);
                }
                else
                {
                    row.Add(null);
                    row.Add(null);
                }
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the allergen rows, one for each product and allergen. Status names from the
        /// server are turned into display texts before they are stored.
        /// </summary>
        protected override List<object[]> GenerateAllergensRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            // This list is read from the base argument type without a cast.
            var relevanceList = productCompareRows.ReportFormulaCompareAllergensRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                var allergen = _viewModelBase.ApiClient.ListObjectCache.Get<ListAllergen>(relevanceInfo.AllergenId, true);

                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                // DisplayVersion fills the ProductVersion slot here, while the composition,
                // quality and price generators use Version.
                row.Add(formula.DisplayVersion);
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(allergen.Code);
                row.Add(allergen.Description.GetText(_selectedDataLanguageId));
                row.Add(allergen.ExtendedDescription.GetText(_selectedDataLanguageId));
                // The calculated status name is converted to its BestmixAllergenStatus display
                // text. The result is dereferenced without a null check, so the name must be a
                // known status.
                row.Add(((BestmixAllergenStatus) BestmixAllergenStatus.GetByName(relevanceInfo.CalculatedStatus)).DisplayValue);
                // With no declaration status, the calculated status name is used, so this cell
                // usually repeats the calculated status. An unknown name gives null through the
                // null-conditional.
                row.Add(((BestmixAllergenStatus) BestmixAllergenStatus.GetByName(relevanceInfo.DeclarationStatus ?? relevanceInfo.CalculatedStatus))?.DisplayValue);
                row.Add(relevanceInfo.Value);
                row.Add(relevanceInfo.MaxCCValue);
                row.Add(relevanceInfo.AllergenUnit);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the claim rows in the column order of CreateClaimsSourceTable. Calculated and
        /// declaration status names are converted to BestmixClaimStatus display texts.
        /// </summary>
        protected override List<object[]> GenerateClaimsRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = productCompareRows.ReportFormulaCompareClaimsRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                var claim = _viewModelBase.ApiClient.ListObjectCache.Get<ListClaim>(relevanceInfo.ClaimId, true);

                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(claim.Code);
                row.Add(claim.Description.GetText(_selectedDataLanguageId));
                row.Add(claim.ExtendedDescription.GetText(_selectedDataLanguageId));
                // The generic lookup followed by ?. gives a null cell for an unknown status name
                // instead of throwing. The allergen generator handles its calculated status
                // differently.
                row.Add(NorrorelEnum.GetByName<BestmixClaimStatus>(relevanceInfo.CalculatedStatus)?.DisplayValue);
                // The declaration status falls back to the calculated status name when it is null,
                // as on the allergens sheet.
                row.Add(NorrorelEnum.GetByName<BestmixClaimStatus>(relevanceInfo.DeclarationStatus ?? relevanceInfo.CalculatedStatus)?.DisplayValue);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the external Sum constraint rows. The shared external constraint list is filtered
        /// by type name, and each remaining row is laid out in the order of
        /// AddExternalSumSourceTable.
        /// </summary>
        protected override List<object[]> GenerateExternalSumRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            // Only rows whose ExternalConstraintTypeName equals the Sum name pass. The Ratio and
            // Combination generators filter on their own names, so a row reaches at most one of
            // the three sheets. A row with any other name reaches none of them.
            var relevanceList = productCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x => x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name).ToList();

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);

                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                // Version information comes before the constraint fields on the external sheets,
                // matching their schema.
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                // Code and descriptions come from the constraint row as plain strings. They are
                // not looked up in the cache or rendered per language.
                row.Add(relevanceInfo.Code);
                row.Add(relevanceInfo.Description);
                row.Add(relevanceInfo.ExtendedDescription);
                row.Add(relevanceInfo.Percentage);
                row.Add(relevanceInfo.Weight);
                row.Add(relevanceInfo.Batch);
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);
                row.Add(relevanceInfo.LowerLimit);
                row.Add(relevanceInfo.UpperLimit);
                // The display value fills the Type column that closes the Sum and Ratio schemas.
                row.Add(relevanceInfo.ConstraintTypeDisplayValue);

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the external Ratio constraint rows from the same shared list, keeping only the
        /// Ratio type name.
        /// </summary>
        protected override List<object[]> GenerateExternalRatioRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = productCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x => x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name).ToList();

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);

                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                row.Add(relevanceInfo.Code);
                row.Add(relevanceInfo.Description);
                row.Add(relevanceInfo.ExtendedDescription);
                // Weight is the only amount on a ratio row and fills the IngoingWeight column.
                row.Add(relevanceInfo.Weight);
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);
                row.Add(relevanceInfo.LowerLimit);
                row.Add(relevanceInfo.UpperLimit);
                row.Add(relevanceInfo.ConstraintTypeDisplayValue);

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds the external Combination constraint rows from the same shared list, keeping only
        /// the Comb type name.
        /// </summary>
        protected override List<object[]> GenerateExternalCombinationRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = productCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x => x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Comb.Name).ToList();

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);

                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                row.Add(relevanceInfo.Code);
                row.Add(relevanceInfo.Description);
                row.Add(relevanceInfo.ExtendedDescription);
                // IngredientsUsed fills the int column of that name and is followed only by
                // Minimum and Maximum.
                row.Add(relevanceInfo.IngredientsUsed);
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Builds one declaration row per row from the server, in the order of
        /// AddDeclarationSourceTable. The eight extra product values and version information come
        /// before the article pair.
        /// </summary>
        protected override List<object[]> GenerateDeclarationRows(CalculateRecipeBaseCompareReportRowsArg productCompareRows)
        {
            var relevanceList = productCompareRows.ReportFormulaCompareDeclarationRows;

            var rows = new List<object[]>();
            var row = new List<object>();

            foreach (var relevanceInfo in relevanceList)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(relevanceInfo.FormulaId, true);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                // Directly after the main product values come the extra product values. That is
                // earlier than on every other sheet, where the optional article pair comes first.
                row.Add(formula.DisplayVersion);
                row.Add(formula.AnimalType.Description.GetText(_selectedDataLanguageId));
                var folderDescription = formula.Folder.Description.GetText(_selectedDataLanguageId);
                var folderText = folderDescription.IsNullOrWhiteSpace() ? formula.Folder.Code : folderDescription;
                row.Add(folderText);
                row.Add(formula.ValidFromLocal);
                row.Add(formula.ValidTillLocal);
                row.Add(formula.ActiveVersion);
                row.Add(formula.CommunicationStatus.DisplayValue);
                row.Add(formula.CreatedOnLocalTime);
                row.Add(formula.CreatedByUserName);
                row.Add(formula.VersionInformation?.GetText(_selectedDataLanguageId));
                // The article pair is added after VersionInformation, matching the declaration
                // schema and captions.
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                // The display value of the layout component fills the untyped LayoutComponent
                // column.
                row.Add(relevanceInfo.LayoutComponentDisplayValue);
                row.Add(relevanceInfo.DeclarationIngredientDescription);
                row.Add(relevanceInfo.Value);
                row.Add(relevanceInfo.Target);
                row.Add(relevanceInfo.Minimum);
                row.Add(relevanceInfo.Maximum);
                row.Add(relevanceInfo.PercentRehydrated);
                row.Add(relevanceInfo.PercentNonWater);
                row.Add(relevanceInfo.NonWaterRehydratedMinimum);
                row.Add(relevanceInfo.NonWaterRehydratedMaximum);
                row.Add(relevanceInfo.PercentNonWaterValue);
                row.Add(relevanceInfo.NonWaterValueMinimum);
                row.Add(relevanceInfo.NonWaterValueMaximum);
                row.Add(relevanceInfo.Priority1);
                row.Add(relevanceInfo.Priority2);
                row.Add(relevanceInfo.Priority3);
                row.Add(relevanceInfo.Priority4);
                row.Add(relevanceInfo.Priority5);

                rows.Add(row.ToArray());
                row.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Merges the filled sheet tables into combinedTable, one new row per source row. The order
        /// is composition, consolidated composition, quality, prices, allergens, then claims, the
        /// three external sheets and the declaration through the shared helpers. Each block copies
        /// the product fields by name and maps its own fields onto the shared columns.
        /// </summary>
        protected override void AddCombinedRows(DataTable compositionTable, DataTable consolidatedCompositionTable, DataTable qualityTable, DataTable pricesTable, DataTable allergenTable, DataTable claimTable, DataTable externalSumTable, DataTable externalRatioTable, DataTable externalCombinationTable, DataTable declarationTable, DataTable combinedTable)
        {
            foreach (DataRow row in compositionTable.Rows)
            {
                // NewRow gives a row with the combined schema. It only becomes part of the table
                // when Rows.Add runs at the end of the block.
                var newRow = combinedTable.NewRow();

                // The product columns are copied by name here, so this code does not depend on the
                // differing column positions of the source sheets.
                MainEntityColumnCombinedData(newRow, row);

                // The material fields go into the generic Code, Description and
                // ExtendedDescription columns that the other blocks share for nutrients, allergens
                // and claims.
                newRow["Code"] = row["MaterialCode"];
                newRow["Description"] = row["MaterialDescription"];
                newRow["ExtendedDescription"] = row["MaterialExtendedDescription"];
                newRow["MaterialSite"] = row["MaterialSite"];
                newRow["MaterialCustomer"] = row["MaterialCustomer"];
                newRow["MaterialVersion"] = row["MaterialVersion"];
                newRow["MaterialPrice"] = row["MaterialPrice"];
                newRow["Percentage"] = row["Percentage"];
                newRow["IngoingWeight"] = row["IngoingWeight"];
                newRow["Batch"] = row["Batch"];
                // These four column names exist in both tables only when articles are on. Reading
                // them with _useArticles off would throw, which is why the copy is guarded.
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                    newRow["MaterialArticleCode"] = row["MaterialArticleCode"];
                    newRow["MaterialArticleDescription"] = row["MaterialArticleDescription"];
                }
                // The label is what tells the composition rows apart from the other kinds of rows
                // in the merged table.
                newRow["ReportType"] = "Composition";
                newRow["InclusionRate"] = row["InclusionRate"];
                newRow["VersionInformation"] = row["VersionInformation"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];

                combinedTable.Rows.Add(newRow);
            }

            // Consolidated rows copy fewer fields than composition rows. Their source has no
            // material site, version or price columns.
            foreach (DataRow row in consolidatedCompositionTable.Rows)
            {
                var newRow = combinedTable.NewRow();

                MainEntityColumnCombinedData(newRow, row);

                // The consolidated material fields map onto the same generic and amount columns as
                // composition rows.
                newRow["Code"] = row["MaterialCode"];
                newRow["Description"] = row["MaterialDescription"];
                newRow["ExtendedDescription"] = row["MaterialExtendedDescription"];
                newRow["MaterialCustomer"] = row["MaterialCustomer"];
                newRow["Percentage"] = row["Percentage"];
                newRow["IngoingWeight"] = row["IngoingWeight"];
                newRow["Batch"] = row["Batch"];
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                    newRow["MaterialArticleCode"] = row["MaterialArticleCode"];
                    newRow["MaterialArticleDescription"] = row["MaterialArticleDescription"];
                }
                newRow["ReportType"] = "Consolidated composition";
                newRow["VersionInformation"] = row["VersionInformation"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];

                combinedTable.Rows.Add(newRow);
            }

            // Quality rows put the nutrient into the generic code and description columns. Unit,
            // Type, Sequence and the end-product values use their own columns.
            foreach (DataRow row in qualityTable.Rows)
            {
                var newRow = combinedTable.NewRow();

                MainEntityColumnCombinedData(newRow, row);

                newRow["Code"] = row["NutrientCode"];
                newRow["Description"] = row["NutrientDescription"];
                newRow["Unit"] = row["Unit"];
                newRow["Type"] = row["Type"];
                // The quality Value is copied into all three amount columns. For example, a value
                // of 12.5 appears as 12.5 in Percentage, IngoingWeight and Batch, next to the
                // composition amounts.
                newRow["Percentage"] = row["Value"];
                newRow["IngoingWeight"] = row["Value"];
                newRow["Batch"] = row["Value"];
                if (_useArticles)
                {
                    // Quality sheets have only the product article pair, so the material article
                    // columns stay unset on these rows.
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }
                newRow["Sequence"] = row["Sequence"];
                newRow["ReportType"] = "Quality";
                newRow["ValueOnEndProduct"] = row["ValueOnEndProduct"];
                newRow["TargetOnEndProduct"] = row["TargetOnEndProduct"];
                newRow["VersionInformation"] = row["VersionInformation"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];

                combinedTable.Rows.Add(newRow);
            }

            // Price rows carry no material or nutrient. Only the product fields, the article pair,
            // the label and the version information are set.
            foreach (DataRow row in pricesTable.Rows)
            {
                var newRow = combinedTable.NewRow();

                MainEntityColumnCombinedData(newRow, row);

                // The product price is copied into all three amount columns, the same way as the
                // quality value. Historical price is not carried over.
                newRow["Percentage"] = row["Price"];
                newRow["IngoingWeight"] = row["Price"];
                newRow["Batch"] = row["Price"];
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }
                newRow["ReportType"] = "Price";
                newRow["VersionInformation"] = row["VersionInformation"];

                combinedTable.Rows.Add(newRow);
            }

            // The allergen table may be null, in which case no allergen rows are merged. The other
            // tables are iterated without such a check.
            if (allergenTable != null)
            {
                // The display texts of all allergen statuses, in GetAll order, are built once. The
                // position of a text in this list is the number stored below.
                var allergenStatusDescriptions = BestmixAllergenStatus.GetAll().Select(x => x.DisplayValue).ToList();

                foreach (DataRow row in allergenTable.Rows)
                {
                    var newRow = combinedTable.NewRow();

                    MainEntityColumnCombinedData(newRow, row);
                    if (_useArticles)
                    {
                        newRow["ArticleCode"] = row["ArticleCode"];
                        newRow["ArticleDescription"] = row["ArticleDescription"];
                    }

                    newRow["Code"] = row["AllergenCode"];
                    newRow["Description"] = row["AllergenDescription"];
                    newRow["ExtendedDescription"] = row["AllergenExtendedDescription"];
                    // A declared status takes precedence over the calculated one; DBNull marks an
                    // empty cell. For example, if the declared text is the third entry in the
                    // list, the value is 2. A text that matches no entry gives -1 from IndexOf.
                    var statusEnumValue = row["DeclarationStatus"] != DBNull.Value ? allergenStatusDescriptions.IndexOf(row["DeclarationStatus"].ToString()) : allergenStatusDescriptions.IndexOf(row["CalculatedStatus"].ToString());
                    // The status index fills all three amount columns, so allergen rows also show
                    // a number where the other report types show their amounts.
                    newRow["Percentage"] = statusEnumValue;
                    newRow["IngoingWeight"] = statusEnumValue;
                    newRow["Batch"] = statusEnumValue;
                    newRow["ReportType"] = "Allergens";
                    newRow["VersionInformation"] = row["VersionInformation"];

                    combinedTable.Rows.Add(newRow);
                }
            }

            // The remaining sheets are merged by shared helpers, each given the same combined
            // table and a true flag. What the flag selects is decided in those helpers.
            AddClaims(claimTable, combinedTable, true);
            AddExternalSumConstraints(externalSumTable, combinedTable, true);
            AddExternalRatioConstraints(externalRatioTable, combinedTable, true);
            AddExternalCombinationConstraints(externalCombinationTable, combinedTable, true);
            AddDeclaration(declarationTable, combinedTable, true);
        }

        /// <summary>
        /// Products add no claim-specific columns to the combined rows. Leaving this override empty
        /// keeps the new row as the shared claim code filled it.
        /// </summary>
        protected override void AddClaimCustomColumns(DataRow row, DataRow newRow)
        {
        }
    }
}
