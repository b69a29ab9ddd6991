/*
 * Builds the spreadsheet preview for comparing recipe-based formulas: one sheet per report
 * section, plus a combined sheet that stacks every section into a single shared column layout.
 * GenerateSpreadsheets drives the flow. It creates each sheet from a pair of hooks (a DataTable
 * schema and a caption list), fills each table through AddRows with the matching Generate*Rows
 * method, and then copies every filled table into the combined table through AddCombinedRows and
 * its helpers. Rows are positional object arrays, so a row generator, its source table and its
 * caption list must list their columns in the same order and under the same _useArticles branch.
 * The external sum, ratio, combination and declaration sections rest on virtual hooks whose
 * defaults return null or empty lists. The declaration sheet is built only when the client has the
 * declaration feature.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare
{
    /// <summary>
    /// Generic over the shared compare settings, the cached list formula type and the report
    /// result. TListFormula must expose an article and an animal type because the row generators
    /// read formula.Article and formula.AnimalType from the list object cache entry. Subclasses
    /// must supply ConsolidatedCompositionSheetTitle and MainEntityColumnCombinedData, and they may
    /// override any virtual table, caption or row hook.
    /// </summary>
    public abstract class RecipeBaseComparePreviewHelper<TSharedFormulaCompare, TListFormula, TReportResult> : FormulaComparePreviewHelper<TSharedFormulaCompare, TReportResult>
        where TSharedFormulaCompare : SharedFormulaCompare
        where TListFormula : class, IListFormula, IHasArticle, IHasAnimalType
        where TReportResult : CalculateRecipeBaseCompareReportRowsArg
    {
        /// <summary>
        /// Fixed title for the combined sheet; unlike the section titles below, it cannot be
        /// overridden.
        /// </summary>
        public string CombinedSheetTitle => "Combined data";

        /// <summary>
        /// Abstract, so every subclass has to name the consolidated composition sheet.
        /// </summary>
        public abstract string ConsolidatedCompositionSheetTitle { get; }
        /// <summary>
        /// Null by default, like the two titles below. The value goes unchanged into the matching
        /// Create*Sheet call, so a sheet built without an override gets a null Title.
        /// </summary>
        public virtual string ExternalSumSheetTitle => null;
        public virtual string ExternalRatioSheetTitle => null;
        public virtual string ExternalCombinationSheetTitle => null;
        /// <summary>
        /// Read only when the declaration feature is on, because CreateDeclarationSheet is called
        /// only in that case.
        /// </summary>
        public virtual string DeclarationSheetTitle => null;

        /// <summary>
        /// Passes both arguments straight to the base class; this class declares no state of its
        /// own.
        /// </summary>
        public RecipeBaseComparePreviewHelper(ViewModelBase viewModelBase, TSharedFormulaCompare sharedFormulaCompare) : base(viewModelBase, sharedFormulaCompare)
        {
        }

        /// <summary>
        /// Runs in three phases whose order matters. First it creates every sheet with an empty,
        /// schema-only table. Then it fills each section table from the report result. Only after
        /// that does it build the combined table, because AddCombinedRows reads the rows that the
        /// earlier AddRows calls put in.
        /// </summary>
        protected override List<NorrorelSpreadsheetSheet> GenerateSpreadsheets(TReportResult reportCompareResult)
        {
            var compositionSheet = CreateCompositionSheet(CompositionSheetTitle);
            var consolidatedCompositionSheet = CreateConsolidatedCompositionSheet(ConsolidatedCompositionSheetTitle);
            var qualitySheet = CreateQualitySheet(QualitySheetTitle);
            var allergenSheet = CreateAllergensSheet(AllergensSheetTitle);
            var claimsSheet = CreateClaimsSheet(ClaimsSheetTitle);
            var pricesSheet = CreatePricesSheet(PricesSheetTitle);
            var externalSumSheet = CreateExternalSumSheet(ExternalSumSheetTitle);
            var externalRatioSheet = CreateExternalRatioSheet(ExternalRatioSheetTitle);
            var externalCombinationSheet = CreateExternalCombinationSheet(ExternalCombinationSheetTitle);
            var combinedSheet = CreateCombinedSheet(CombinedSheetTitle);

            // These local table references are the ones AddRows fills below and AddCombinedRows
            // later reads, so each must come from the sheet it belongs to.
            var compositionTable = compositionSheet.SourceTable;
            var consolidatedCompositionTable = consolidatedCompositionSheet.SourceTable;
            var qualityTable = qualitySheet.SourceTable;
            var allergenTable = allergenSheet.SourceTable;
            var claimTable = claimsSheet.SourceTable;
            var pricesTable = pricesSheet.SourceTable;
            var externalSumTable = externalSumSheet.SourceTable;
            var externalRatioTable = externalRatioSheet.SourceTable;
            var externalCombinationTable = externalCombinationSheet.SourceTable;
            var combinedTable = combinedSheet.SourceTable;

            // Each call pairs a table with the generator whose positional values match that
            // table's columns; the generator receives the whole report result and picks its own
            // row collection from it.
            AddRows(reportCompareResult, compositionTable, GenerateCompositionRows);
            AddRows(reportCompareResult, consolidatedCompositionTable, GenerateConsolidatedCompositionRows);
            AddRows(reportCompareResult, qualityTable, GenerateQualityRows);
            AddRows(reportCompareResult, allergenTable, GenerateAllergensRows);
            AddRows(reportCompareResult, claimTable, GenerateClaimsRows);
            AddRows(reportCompareResult, pricesTable, GeneratePricesRows);
            // With the default hooks, the external source tables are null and these three
            // generators return empty lists; a subclass that wants these sections overrides the
            // table, caption and row hooks together.
            AddRows(reportCompareResult, externalSumTable, GenerateExternalSumRows);
            AddRows(reportCompareResult, externalRatioTable, GenerateExternalRatioRows);
            AddRows(reportCompareResult, externalCombinationTable, GenerateExternalCombinationRows);
            // The declaration table and sheet stay null when the feature is off. AddDeclaration
            // checks for a null table, and the final Where drops the null sheet from the result.
            DataTable declarationTable = null;
            NorrorelSpreadsheetSheet declarationSheet = null;
            // The current client's permissions decide whether the declaration section exists at
            // all in this run.
            if (ViewModelBase.ApplicationServices.ClientContext.Permissions.HasFeature(BestmixFeature.UseDeclaration))
            {
                declarationSheet = CreateDeclarationSheet(DeclarationSheetTitle);
                declarationTable = declarationSheet.SourceTable;
                AddRows(reportCompareResult, declarationTable, GenerateDeclarationRows);
            }

            // Must run after every AddRows call above, including the conditional declaration one,
            // so that each source table already holds its rows when it is copied.
            AddCombinedRows(compositionTable, consolidatedCompositionTable, qualityTable, pricesTable, allergenTable,
                claimTable, externalSumTable, externalRatioTable, externalCombinationTable, declarationTable, combinedTable);

            // The order of this list is the order in which the sheets are returned, and it differs
            // from the creation order above. The external sections follow quality, declaration
            // sits between claims and prices, and the combined sheet comes last. Null entries are
            // filtered out rather than passed on.
            return new List<NorrorelSpreadsheetSheet>()
                {compositionSheet, consolidatedCompositionSheet, qualitySheet, externalSumSheet, externalRatioSheet, externalCombinationSheet, allergenSheet, claimsSheet, declarationSheet, pricesSheet, combinedSheet}
                .Where(x => x != null).ToList();
        }

        /// <summary>
        /// This column order is the contract with GenerateConsolidatedCompositionRows and
        /// CreateConsolidatedCompositionColumnCaptions: main entity columns, four material text
        /// columns, the three double amounts, the optional article block, and last the recipe
        /// animal type.
        /// </summary>
        protected virtual DataTable CreateConsolidatedCompositionSourceTable()
        {
            var table = new DataTable();
            AddMainEntityColumns(table);
            table.Columns.Add("MaterialCode", typeof(string));
            table.Columns.Add("MaterialDescription", typeof(string));
            table.Columns.Add("MaterialExtendedDescription", typeof(string));
            table.Columns.Add("MaterialCustomer", typeof(string));
            table.Columns.Add("Percentage", typeof(double));
            table.Columns.Add("IngoingWeight", typeof(double));
            table.Columns.Add("Batch", typeof(double));
            // With articles on, both the formula's and the material's code and description columns
            // are added. AddCombinedRows reads them as ArticleCode, ArticleDescription,
            // MaterialArticleCode and MaterialArticleDescription.
            if (_useArticles)
            {
                AddArticleColumns(table, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            // The column name stays RecipeAnimalType even when the caption reads product group.
            table.Columns.Add("RecipeAnimalType", typeof(string));

            return table;
        }

        /// <summary>
        /// A plain list of strings with no column names, so the captions can only match the columns
        /// of CreateConsolidatedCompositionSourceTable by position; adding or removing one on a
        /// single side shifts every later caption.
        /// </summary>
        protected virtual List<string> CreateConsolidatedCompositionColumnCaptions()
        {
            var columns = new List<string>();
            AddMainEntityColumnCaptions(columns);
            columns.Add("Material code");
            columns.Add("Material description");
            columns.Add("Material extended description");
            columns.Add("Material customer");
            columns.Add("%");
            columns.Add("Ingoing weight (IW)");
            columns.Add("Batch");
            if (_useArticles)
            {
                AddArticleColumnCaptions(columns, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            // _hasFoodFeature changes only the caption text; the column and the value written into
            // it are the same either way.
            columns.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");

            return columns;
        }

        /// <summary>
        /// Captions for the combined sheet. They follow CreateCombinedSourceTable column by column,
        /// including the article block and the feature-dependent animal type caption, so both lists
        /// have to change together.
        /// </summary>
        protected virtual List<string> CreateCombinedCaptions()
        {
            var columns = new List<string>();
            AddMainEntityColumnCaptions(columns);
            columns.Add("Code");
            columns.Add("Description");
            columns.Add("Extended description");
            columns.Add("Material site");
            columns.Add("Material customer");
            columns.Add("Material version");
            columns.Add("Material price");
            columns.Add("Unit");
            columns.Add("Type");
            columns.Add("%");
            columns.Add("Ingoing weight (IW)");
            columns.Add("Batch");
            if (_useArticles)
            {
                AddArticleColumnCaptions(columns, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            columns.Add("Sequence");
            columns.Add("Report type");
            columns.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            columns.Add("Inclusion rate");
            columns.Add("Minimum");
            columns.Add("Maximum");
            columns.Add("Lower limit");
            columns.Add("Upper limit");
            columns.Add("Ingredients used");
            columns.Add("Layout component");
            columns.Add("Target");
            columns.Add("% rehydrated");
            columns.Add("% non-water");
            columns.Add("Non-water rehydrated minimum");
            columns.Add("Non-water rehydrated maximum");
            columns.Add("% non-water value");
            columns.Add("Non-water value minimum");
            columns.Add("Non-water value maximum");
            columns.Add("Priority 1");
            columns.Add("Priority 2");
            columns.Add("Priority 3");
            columns.Add("Priority 4");
            columns.Add("Priority 5");

            return columns;
        }

        /// <summary>
        /// A superset schema that every section maps into. Each section fills only the columns it
        /// has and leaves the rest unset, while ReportType records which section a row came from.
        /// Percentage, IngoingWeight and Batch double as the value slot for sections that carry a
        /// single number, such as quality, price, allergen, claim and declaration rows.
        /// </summary>
        protected virtual DataTable CreateCombinedSourceTable()
        {
            var table = new DataTable();
            AddMainEntityColumns(table);
            table.Columns.Add("Code", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("ExtendedDescription", typeof(string));
            table.Columns.Add("MaterialSite", typeof(string));
            table.Columns.Add("MaterialCustomer", typeof(string));
            table.Columns.Add("MaterialVersion", typeof(int));
            // Percentage, IngoingWeight and Batch are double columns, so the integer status
            // indexes that the allergen and claim mappings write into them are stored as doubles.
            table.Columns.Add("MaterialPrice", typeof(double));
            table.Columns.Add("Unit", typeof(string));
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("Percentage", typeof(double));
            table.Columns.Add("IngoingWeight", typeof(double));
            table.Columns.Add("Batch", typeof(double));
            if (_useArticles)
            {
                AddArticleColumns(table, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }

            // The columns after the article block are filled only by some sections. Sequence comes
            // from quality rows, InclusionRate from composition rows, IngredientsUsed from
            // external combinations, and the columns from LayoutComponent onward from declaration
            // rows.
            table.Columns.Add("Sequence", typeof(int));
            table.Columns.Add("ReportType", typeof(string));
            table.Columns.Add("RecipeAnimalType", typeof(string));
            table.Columns.Add("InclusionRate", typeof(double));
            table.Columns.Add("Minimum", typeof(double));
            table.Columns.Add("Maximum", typeof(double));
            table.Columns.Add("LowerLimit", typeof(double));
            table.Columns.Add("UpperLimit", typeof(double));
            table.Columns.Add("IngredientsUsed", typeof(int));
            table.Columns.Add("LayoutComponent", typeof(string));
            table.Columns.Add("Target", typeof(double));
            table.Columns.Add("PercentRehydrated", typeof(double));
            table.Columns.Add("PercentNonWater", typeof(double));
            table.Columns.Add("NonWaterRehydratedMinimum", typeof(double));
            table.Columns.Add("NonWaterRehydratedMaximum", typeof(double));
            table.Columns.Add("PercentNonWaterValue", typeof(double));
            table.Columns.Add("NonWaterValueMinimum", typeof(double));
            table.Columns.Add("NonWaterValueMaximum", typeof(double));
            table.Columns.Add("Priority1", typeof(int));
            table.Columns.Add("Priority2", typeof(int));
            table.Columns.Add("Priority3", typeof(int));
            table.Columns.Add("Priority4", typeof(int));
            table.Columns.Add("Priority5", typeof(int));

            return table;
        }

        /// <summary>
        /// Turns each consolidated composition report row into a positional value array. It looks
        /// up the formula and the material in the list object cache by id and resolves every text
        /// in the selected data language.
        /// </summary>
        protected virtual List<object[]> GenerateConsolidatedCompositionRows(TReportResult recipeBaseCompareRows)
        {
            var reportRows = recipeBaseCompareRows.ReportFormulaCompareConsolidatedCompositionRows;
            var rows = new List<object[]>();
            // A single scratch list is reused for every row. ToArray copies its current values
            // into a new array and Clear empties the list for the next row, so the arrays stored
            // in rows do not share state.
            var newRow = new List<object>();
            // Without a report language, the method returns the empty list before reading any
            // report rows, so no consolidated composition rows are produced.
            if (_configuration.Settings.ReportLanguageId == null)
            {
                return rows;
            }

            foreach (var row in reportRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<TListFormula>(row.FormulaId);
                var material = _viewModelBase.ApiClient.ListObjectCache.Get<ListIngredient>(row.MaterialId);
                // The formula values come first, ahead of the material values, and must line up
                // with the columns AddMainEntityColumns adds at the start of the table.
                newRow.Add(formula.Code);
                newRow.Add(formula.Description.GetText(_selectedDataLanguageId));
                // Site and customer are optional on the formula; the null-conditional puts a null
                // value into the row instead of throwing.
                newRow.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.DisplayVersion);
                newRow.Add(material.Code);
                newRow.Add(material.Description.GetText(_selectedDataLanguageId));
                newRow.Add(material.ExtendedDescription.GetText(_selectedDataLanguageId));
                newRow.Add(material.Customer?.Description.GetText(_selectedDataLanguageId));
                // Percentage, Weight and Batch are copied from the report row as they are; Weight
                // fills the IngoingWeight column.
                newRow.Add(row.Percentage);
                newRow.Add(row.Weight);
                newRow.Add(row.Batch);
                // Four article values in the order formula code, formula description, material
                // code, material description, matching the article columns added with both
                // ArticleFields flags.
                if (_useArticles)
                {
                    newRow.Add(formula.Article?.Code);
                    newRow.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                    newRow.Add(material.Article?.Code);
                    newRow.Add(material.Article?.Description?.GetText(_selectedDataLanguageId));
                }

                // Written last because both the table and the caption list end with the recipe
                // animal type column.
                newRow.Add(formula.AnimalType?.Description.GetText(_selectedDataLanguageId));
                rows.Add(newRow.ToArray());
                newRow.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Copies the section tables into combinedTable in a fixed order: composition, consolidated
        /// composition, quality, prices and allergens here, then claims, the three external
        /// sections and declaration through their helpers. Each source row becomes one combined
        /// row. MainEntityColumnCombinedData copies the shared formula columns first, and the
        /// section-specific columns are then mapped by name. Columns a section does not set stay
        /// unassigned in its rows.
        /// </summary>
        protected virtual void AddCombinedRows(DataTable compositionTable, DataTable consolidatedCompositionTable,
            DataTable qualityTable, DataTable pricesTable, DataTable allergenTable, DataTable claimTable,
            DataTable externalSumTable, DataTable externalRatioTable, DataTable externalCombinationTable, DataTable declarationTable, DataTable combinedTable)
        {
            foreach (DataRow row in compositionTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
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
                // Article columns are copied only when articles are on, because reading a column
                // name a DataRow does not have throws.
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                    newRow["MaterialArticleCode"] = row["MaterialArticleCode"];
                    newRow["MaterialArticleDescription"] = row["MaterialArticleDescription"];
                }
                newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                newRow["InclusionRate"] = row["InclusionRate"];
                // ReportType is a fixed label per section, so rows from different sections that
                // share a code can still be told apart in the combined sheet.
                newRow["ReportType"] = "Composition";
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];
                combinedTable.Rows.Add(newRow);
            }

            // Consolidated rows carry no site, version, price or inclusion rate, so those combined
            // columns stay unset for them.
            foreach (DataRow row in consolidatedCompositionTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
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
                newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                newRow["ReportType"] = "Consolidated composition";
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];
                combinedTable.Rows.Add(newRow);
            }

            // Quality rows reuse Code and Description for the nutrient and keep their Unit, Type
            // and Sequence. The single nutrient Value fills all three amount columns, so a value
            // of 12.5 shows as 12.5 under %, IW and Batch alike.
            foreach (DataRow row in qualityTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
                newRow["Code"] = row["NutrientCode"];
                newRow["Description"] = row["NutrientDescription"];
                newRow["Unit"] = row["Unit"];
                newRow["Type"] = row["Type"];
                newRow["Percentage"] = row["Value"];
                newRow["IngoingWeight"] = row["Value"];
                newRow["Batch"] = row["Value"];
                // Only the formula's article pair is copied for quality rows.
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }
                newRow["Sequence"] = row["Sequence"];
                newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                newRow["ReportType"] = "Quality";
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];
                combinedTable.Rows.Add(newRow);
            }

            // Price rows set no code or description; the price fills all three amount columns, and
            // the main entity columns tie it to its formula.
            foreach (DataRow row in pricesTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
                newRow["Percentage"] = row["Price"];
                newRow["IngoingWeight"] = row["Price"];
                newRow["Batch"] = row["Price"];
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }
                newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                newRow["ReportType"] = "Price";
                combinedTable.Rows.Add(newRow);
            }

            // The allergen table is checked for null before use, unlike the composition, quality
            // and price tables above, which are read directly.
            if (allergenTable != null)
            {
                // Each status text is turned into its position in this list, so the combined sheet
                // holds a number per status instead of text.
                var allergenStatuses = BestmixAllergenStatus.GetAll().Select(x => x.DisplayValue).ToList();
                foreach (DataRow row in allergenTable.Rows)
                {
                    var newRow = combinedTable.NewRow();
                    MainEntityColumnCombinedData(newRow, row);
                    if (_useArticles)
                    {
                        newRow["ArticleCode"] = row["ArticleCode"];
                        newRow["ArticleDescription"] = row["ArticleDescription"];
                    }

                    newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                    newRow["Code"] = row["AllergenCode"];
                    newRow["Description"] = row["AllergenDescription"];
                    newRow["ExtendedDescription"] = row["AllergenExtendedDescription"];
                    // The declared status wins when its cell is not DBNull; otherwise the
                    // calculated one is used. If the status text is the third entry of the list,
                    // all three amount columns get 2, and text not found in the list gives -1.
                    // Rows filled by GenerateAllergensRows already fall back to the calculated
                    // status in their declaration column.
                    var index = row["DeclarationStatus"] != System.DBNull.Value ? allergenStatuses.IndexOf(row["DeclarationStatus"].ToString()) : allergenStatuses.IndexOf(row["CalculatedStatus"].ToString());
                    newRow["Percentage"] = index;
                    newRow["IngoingWeight"] = index;
                    newRow["Batch"] = index;
                    newRow["ReportType"] = "Allergens";
                    combinedTable.Rows.Add(newRow);
                }
            }

            // The remaining sections go through helpers that take an isProduct flag. It is left
            // false here, so none of them writes VersionInformation.
            AddClaims(claimTable, combinedTable);
            AddExternalSumConstraints(externalSumTable, combinedTable);
            AddExternalRatioConstraints(externalRatioTable, combinedTable);
            AddExternalCombinationConstraints(externalCombinationTable, combinedTable);
            // AddDeclaration accepts the null declaration table that is passed when the
            // declaration feature is off.
            AddDeclaration(declarationTable, combinedTable);
        }

        /// <summary>
        /// Maps each claim row into the combined table. The declared status, or else the calculated
        /// one, is encoded as its index among the BestmixClaimStatus display values and written
        /// into all three amount columns. A null claim table adds nothing. When isProduct is true,
        /// both tables must have a VersionInformation column, which CreateCombinedSourceTable here
        /// does not define.
        /// </summary>
        protected void AddClaims(DataTable claimTable, DataTable combinedTable, bool isProduct = false)
        {
            if (claimTable != null)
            {
                // The indexes come from the order of NorrorelEnum.GetAll, so changing that order
                // changes the numbers in the combined sheet.
                var claimStatuses = NorrorelEnum.GetAll<BestmixClaimStatus>().Select(x => x.DisplayValue).ToList();
                foreach (DataRow row in claimTable.Rows)
                {
                    var newRow = combinedTable.NewRow();
                    MainEntityColumnCombinedData(newRow, row);
                    if (_useArticles)
                    {
                        newRow["ArticleCode"] = row["ArticleCode"];
                        newRow["ArticleDescription"] = row["ArticleDescription"];
                    }

                    // Runs before Code, the descriptions and the status columns are set, so any of
                    // those an override writes are overwritten afterwards.
                    AddClaimCustomColumns(row, newRow);
                    newRow["Code"] = row["ClaimCode"];
                    newRow["Description"] = row["ClaimDescription"];
                    newRow["ExtendedDescription"] = row["ClaimExtendedDescription"];
                    // Same fallback and encoding as for allergens: the declared status is used
                    // when its cell is not DBNull, and text missing from the list becomes -1.
                    var index = row["DeclarationStatus"] != System.DBNull.Value ? claimStatuses.IndexOf(row["DeclarationStatus"].ToString()) : claimStatuses.IndexOf(row["CalculatedStatus"].ToString());
                    newRow["Percentage"] = index;
                    newRow["IngoingWeight"] = index;
                    newRow["Batch"] = index;
                    newRow["ReportType"] = "Claims";
                    if (isProduct)
                    {
                        newRow["VersionInformation"] = row["VersionInformation"];
                    }

                    combinedTable.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Maps external sum constraint rows into the combined table, copying code, descriptions,
        /// type, the three amounts and the four limits under the label External sum. The table is
        /// iterated without a null check, so it must exist whenever this runs. With isProduct true,
        /// the rows carry VersionInformation instead of RecipeAnimalType, and both tables must have
        /// that column.
        /// </summary>
        protected void AddExternalSumConstraints(DataTable externalSumTable, DataTable combinedTable, bool isProduct = false)
        {
            foreach (DataRow row in externalSumTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }

                newRow["Code"] = row["SumCode"];
                newRow["Description"] = row["SumDescription"];
                newRow["ExtendedDescription"] = row["SumExtendedDescription"];
                newRow["Type"] = row["Type"];
                newRow["Percentage"] = row["Percentage"];
                newRow["IngoingWeight"] = row["IngoingWeight"];
                newRow["Batch"] = row["Batch"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];
                newRow["ReportType"] = "External sum";
                if (isProduct)
                {
                    newRow["VersionInformation"] = row["VersionInformation"];
                }
                else
                {
                    newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                }

                combinedTable.Rows.Add(newRow);
            }
        }

        // isProduct is only true, when this is called from ProductBaseComparePreviewHelper. Some column names differ
        protected void AddExternalRatioConstraints(DataTable externalRatioTable, DataTable combinedTable, bool isProduct = false)
        {
            // Iterated without a null check, like the sum constraints. Ratio rows set only
            // IngoingWeight among the three amount columns, so Percentage and Batch stay unset;
            // the four limits are copied as for sums.
            foreach (DataRow row in externalRatioTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }

                newRow["Code"] = row["RatioCode"];
                newRow["Description"] = row["RatioDescription"];
                newRow["ExtendedDescription"] = row["RatioExtendedDescription"];
                newRow["IngoingWeight"] = row["IngoingWeight"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["LowerLimit"] = row["LowerLimit"];
                newRow["UpperLimit"] = row["UpperLimit"];
                newRow["ReportType"] = "External ratio";
                if (isProduct)
                {
                    newRow["VersionInformation"] = row["VersionInformation"];
                }
                else
                {
                    newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                }

                combinedTable.Rows.Add(newRow);
            }
        }

        // isProduct is only true, when this is called from ProductBaseComparePreviewHelper. Some column names differ
        protected void AddExternalCombinationConstraints(DataTable externalCombinationTable, DataTable combinedTable, bool isProduct = false)
        {
            // Combination rows fill IngredientsUsed and Minimum and Maximum, but no amount column
            // and no lower or upper limit. The table is again iterated without a null check.
            foreach (DataRow row in externalCombinationTable.Rows)
            {
                var newRow = combinedTable.NewRow();
                MainEntityColumnCombinedData(newRow, row);
                if (_useArticles)
                {
                    newRow["ArticleCode"] = row["ArticleCode"];
                    newRow["ArticleDescription"] = row["ArticleDescription"];
                }

                newRow["Code"] = row["CombinationCode"];
                newRow["Description"] = row["CombinationDescription"];
                newRow["ExtendedDescription"] = row["CombinationExtendedDescription"];
                newRow["IngredientsUsed"] = row["IngredientsUsed"];
                newRow["Minimum"] = row["Minimum"];
                newRow["Maximum"] = row["Maximum"];
                newRow["ReportType"] = "External combination";
                if (isProduct)
                {
                    newRow["VersionInformation"] = row["VersionInformation"];
                }
                else
                {
                    newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                }

                combinedTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Maps declaration rows into the combined table; a null table, as passed when the
        /// declaration feature is off, adds nothing. The declaration Value fills all three amount
        /// columns and the ingredient description becomes Description, with no Code set. The
        /// layout, target, non-water and priority columns are copied one to one into the combined
        /// columns reserved for them.
        /// </summary>
        protected void AddDeclaration(DataTable declarationTable, DataTable combinedTable, bool isProduct = false)
        {
            if (declarationTable != null)
            {
                foreach (DataRow row in declarationTable.Rows)
                {
                    var newRow = combinedTable.NewRow();
                    MainEntityColumnCombinedData(newRow, row);
                    if (_useArticles)
                    {
                        newRow["ArticleCode"] = row["ArticleCode"];
                        newRow["ArticleDescription"] = row["ArticleDescription"];
                    }

                    if (isProduct)
                    {
                        newRow["VersionInformation"] = row["VersionInformation"];
                    }
                    else
                    {
                        newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
                    }

                    newRow["Description"] = row["DeclarationIngredientDescription"];
                    newRow["IngoingWeight"] = row["Value"];
                    newRow["Percentage"] = row["Value"];
                    newRow["Batch"] = row["Value"];
                    newRow["Minimum"] = row["Minimum"];
                    newRow["Maximum"] = row["Maximum"];
                    newRow["LayoutComponent"] = row["LayoutComponent"];
                    newRow["Target"] = row["Target"];
                    newRow["PercentRehydrated"] = row["PercentRehydrated"];
                    newRow["PercentNonWater"] = row["PercentNonWater"];
                    newRow["NonWaterRehydratedMinimum"] = row["NonWaterRehydratedMinimum"];
                    newRow["NonWaterRehydratedMaximum"] = row["NonWaterRehydratedMaximum"];
                    newRow["PercentNonWaterValue"] = row["PercentNonWaterValue"];
                    newRow["NonWaterValueMinimum"] = row["NonWaterValueMinimum"];
                    newRow["NonWaterValueMaximum"] = row["NonWaterValueMaximum"];
                    newRow["Priority1"] = row["Priority1"];
                    newRow["Priority2"] = row["Priority2"];
                    newRow["Priority3"] = row["Priority3"];
                    newRow["Priority4"] = row["Priority4"];
                    newRow["Priority5"] = row["Priority5"];
                    newRow["ReportType"] = "Declaration";
                    combinedTable.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// The default for the subclass-specific claim columns, called from AddClaims for every
        /// claim row; it copies RecipeAnimalType, and an override can write a different grouping
        /// column instead.
        /// </summary>
        protected virtual void AddClaimCustomColumns(DataRow row, DataRow newRow)
        {
            newRow["RecipeAnimalType"] = row["RecipeAnimalType"];
        }

        /// <summary>
        /// Unlike the composition tables, the recipe animal type sits right after the main entity
        /// columns here, before the article block, and GenerateAllergensRows writes its values in
        /// exactly this order. Value and MaxCCValue are doubles, while ParticulateValue and
        /// TotalCcValue are strings.
        /// </summary>
        protected virtual DataTable CreateAllergensSourceTable()
        {
            var table = new DataTable();
            AddMainEntityColumns(table);
            table.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(table, ArticleFields.CodeAndDescription);
            }

            table.Columns.Add("AllergenCode", typeof(string));
            table.Columns.Add("AllergenDescription", typeof(string));
            table.Columns.Add("AllergenExtendedDescription", typeof(string));
            // Both statuses are stored as display text; AddCombinedRows turns them back into list
            // indexes.
            table.Columns.Add("CalculatedStatus", typeof(string));
            table.Columns.Add("DeclarationStatus", typeof(string));
            table.Columns.Add("Value", typeof(double));
            table.Columns.Add("MaxCCValue", typeof(double));
            table.Columns.Add("AllergenUnit", typeof(string));
            table.Columns.Add("ParticulateValue", typeof(string));
            table.Columns.Add("TotalCcValue", typeof(string));
            return table;
        }

        /// <summary>
        /// One caption per column of CreateAllergensSourceTable, in the same order and under the
        /// same article branch.
        /// </summary>
        protected virtual List<string> CreateAllergensColumnCaptions()
        {
            var columns = new List<string>();
            AddMainEntityColumnCaptions(columns);
            columns.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(columns, ArticleFields.CodeAndDescription);
            }

            columns.Add("Allergen code");
            columns.Add("Allergen description");
            columns.Add("Allergen extended description");
            columns.Add("Calculated status");
            columns.Add("Declaration status");
            columns.Add("Value");
            columns.Add("Max CC Value");
            columns.Add("Allergen unit");
            columns.Add("Particulate value");
            columns.Add("Total CC value");
            return columns;
        }

        /// <summary>
        /// Same leading layout as the allergen table, followed by the claim code, the two
        /// descriptions and the two status texts.
        /// </summary>
        protected virtual DataTable CreateClaimsSourceTable()
        {
            var table = new DataTable();
            AddMainEntityColumns(table);
            table.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(table, ArticleFields.CodeAndDescription);
            }

            table.Columns.Add("ClaimCode", typeof(string));
            table.Columns.Add("ClaimDescription", typeof(string));
            table.Columns.Add("ClaimExtendedDescription", typeof(string));
            table.Columns.Add("CalculatedStatus", typeof(string));
            table.Columns.Add("DeclarationStatus", typeof(string));
            return table;
        }

        /// <summary>
        /// Captions in the column order of CreateClaimsSourceTable.
        /// </summary>
        protected virtual List<string> CreateClaimsColumnCaptions()
        {
            var columns = new List<string>();
            AddMainEntityColumnCaptions(columns);
            columns.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(columns, ArticleFields.CodeAndDescription);
            }

            columns.Add("Claim code");
            columns.Add("Claim description");
            columns.Add("Claim extended description");
            columns.Add("Calculated status");
            columns.Add("Declaration status");
            return columns;
        }

        /// <summary>
        /// Builds one array per allergen report row from the cached formula and allergen,
        /// converting the status enum names to their display text.
        /// </summary>
        protected virtual List<object[]> GenerateAllergensRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            var reportRows = recipeBaseCompareRows.ReportFormulaCompareAllergensRows;
            var rows = new List<object[]>();
            var newRow = new List<object>();
            foreach (var row in reportRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<TListFormula>(row.FormulaId);
                var allergen = _viewModelBase.ApiClient.ListObjectCache.Get<ListAllergen>(row.AllergenId);
                newRow.Add(formula.Code);
                newRow.Add(formula.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.DisplayVersion);
                newRow.Add(formula.AnimalType?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    newRow.Add(formula.Article?.Code);
                    newRow.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }

                newRow.Add(allergen.Code);
                newRow.Add(allergen.Description.GetText(_selectedDataLanguageId));
                newRow.Add(allergen.ExtendedDescription.GetText(_selectedDataLanguageId));
                newRow.Add(BestmixAllergenStatus.GetByName(row.CalculatedStatus).DisplayValue);
                // The declaration column falls back to the calculated status when no declaration
                // exists, so it always shows the effective status; the null-conditional leaves the
                // cell null when the lookup returns nothing.
                newRow.Add(BestmixAllergenStatus.GetByName(row.DeclarationStatus ?? row.CalculatedStatus)?.DisplayValue);
                newRow.Add(row.Value);
                newRow.Add(row.MaxCCValue);
                newRow.Add(row.AllergenUnit);
                newRow.Add(row.ParticulateValue);
                newRow.Add(row.TotalCcValue);
                rows.Add(newRow.ToArray());
                newRow.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Same layout and reuse of the scratch list as GenerateAllergensRows, with claim statuses
        /// looked up through NorrorelEnum.GetByName for BestmixClaimStatus.
        /// </summary>
        protected virtual List<object[]> GenerateClaimsRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            var reportRows = recipeBaseCompareRows.ReportFormulaCompareClaimsRows;
            var rows = new List<object[]>();
            var newRow = new List<object>();
            foreach (var row in reportRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<TListFormula>(row.FormulaId);
                var claim = _viewModelBase.ApiClient.ListObjectCache.Get<ListClaim>(row.ClaimId);
                newRow.Add(formula.Code);
                newRow.Add(formula.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                newRow.Add(formula.DisplayVersion);
                newRow.Add(formula.AnimalType?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    newRow.Add(formula.Article?.Code);
                    newRow.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }

                newRow.Add(claim.Code);
                newRow.Add(claim.Description.GetText(_selectedDataLanguageId));
                newRow.Add(claim.ExtendedDescription.GetText(_selectedDataLanguageId));
                // Both lookups are null-conditional, so a lookup that returns null gives a null
                // value rather than throwing; the declaration column again falls back to the
                // calculated status.
                newRow.Add(NorrorelEnum.GetByName<BestmixClaimStatus>(row.CalculatedStatus)?.DisplayValue);
                newRow.Add(NorrorelEnum.GetByName<BestmixClaimStatus>(row.DeclarationStatus ?? row.CalculatedStatus)?.DisplayValue);
                rows.Add(newRow.ToArray());
                newRow.Clear();
            }

            return rows;
        }

        /// <summary>
        /// Pairs the table from the virtual schema hook with the captions from its twin hook;
        /// overriding one of the pair needs the matching change in the other.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateConsolidatedCompositionSheet(string title)
        {
            var table = CreateConsolidatedCompositionSourceTable();
            var captions = CreateConsolidatedCompositionColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Same pairing for the allergen hooks.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateAllergensSheet(string title)
        {
            var table = CreateAllergensSourceTable();
            var captions = CreateAllergensColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Same pairing for the claim hooks.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateClaimsSheet(string title)
        {
            var table = CreateClaimsSourceTable();
            var captions = CreateClaimsColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Same pairing for the combined table and captions that AddCombinedRows fills.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateCombinedSheet(string title)
        {
            var table = CreateCombinedSourceTable();
            var captions = CreateCombinedCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Uses the AddExternalSum* hooks, which return null by default, so without an override
        /// this sheet has neither a table nor captions.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateExternalSumSheet(string title)
        {
            var table = AddExternalSumSourceTable();
            var captions = AddExternalSumColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Same pattern as CreateExternalSumSheet, for the ratio hooks.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateExternalRatioSheet(string title)
        {
            var table = AddExternalRatioSourceTable();
            var captions = AddExternalRatioColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Same pattern as CreateExternalSumSheet, for the combination hooks.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateExternalCombinationSheet(string title)
        {
            var table = AddExternalCombinationSourceTable();
            var captions = AddExternalCombinationColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Called only when the declaration feature is on; its hooks return null unless overridden.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateDeclarationSheet(string title)
        {
            var table = AddDeclarationSourceTable();
            var captions = AddDeclarationColumnCaptions();
            var sheet = new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = title
            };
            return sheet;
        }

        /// <summary>
        /// Copies the main entity columns from a section row into a combined row. Every mapping in
        /// this class calls it first for each row, so it decides how a formula is identified in the
        /// combined sheet.
        /// </summary>
        protected abstract void MainEntityColumnCombinedData(DataRow newRow, DataRow row);

        /// <summary>
        /// The schema hooks for the optional sections return null by default; a subclass that shows
        /// these sections overrides them together with the caption and row hooks below.
        /// </summary>
        protected virtual DataTable AddExternalSumSourceTable()
        {
            return null;
        }

        protected virtual DataTable AddExternalRatioSourceTable()
        {
            return null;
        }

        protected virtual DataTable AddExternalCombinationSourceTable()
        {
            return null;
        }

        protected virtual DataTable AddDeclarationSourceTable()
        {
            return null;
        }

        /// <summary>
        /// The caption hooks, null by default, paired one to one with the schema hooks above.
        /// </summary>
        protected virtual List<string> AddExternalSumColumnCaptions()
        {
            return null;
        }

        protected virtual List<string> AddExternalRatioColumnCaptions()
        {
            return null;
        }

        protected virtual List<string> AddExternalCombinationColumnCaptions()
        {
            return null;
        }

        protected virtual List<string> AddDeclarationColumnCaptions()
        {
            return null;
        }

        /// <summary>
        /// The row hooks return an empty list by default, so the optional sections produce no rows
        /// until they are overridden.
        /// </summary>
        protected virtual List<object[]> GenerateExternalSumRows(TReportResult recipeBaseCompareRows)
        {
            return new List<object[]>();
        }

        protected virtual List<object[]> GenerateExternalRatioRows(TReportResult recipeBaseCompareRows)
        {
            return new List<object[]>();
        }

        protected virtual List<object[]> GenerateExternalCombinationRows(TReportResult recipeBaseCompareRows)
        {
            return new List<object[]>();
        }

        /// <summary>
        /// Runs only when the declaration feature is on, since GenerateSpreadsheets calls AddRows
        /// with it inside the feature check.
        /// </summary>
        protected virtual List<object[]> GenerateDeclarationRows(TReportResult recipeBaseCompareRows)
        {
            return new List<object[]>();
        }
    }
}
