/*
 * Builds the composition, quality and prices sheets of a formula comparison report from a server
 * calculation. CreateDataSheets splits the selected formula ids into chunks and, for each chunk,
 * temporarily rewrites the live selection in the shared configuration. It then calls the server
 * function, which reads that configuration, and merges each chunk's rows into one result. The
 * original selection is restored afterwards. Subclasses supply the function, titles, table
 * layouts, captions and row generators, while the base class assembles the sheets, fills their
 * rows and blanks price columns when prices are hidden.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using System.Data;

namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare
{
    /// <summary>
    /// TReportResult is both the deserialized server result and the accumulator that chunk results
    /// are appended to, so its row lists must be non-null for merged rows to be kept.
    /// </summary>
    public abstract class FormulaComparePreviewHelper<TSharedFormulaCompare, TReportResult>
        where TSharedFormulaCompare : SharedFormulaCompare
        where TReportResult : CalculateFormulaCompareReportRowsArg
    {
        protected readonly ViewModelBase _viewModelBase;
        protected readonly Configuration _configuration;
        protected readonly TSharedFormulaCompare _sharedFormulaCompare;
        /// <summary>
        /// Read once in the constructor from the report settings, so later changes to the
        /// configuration's report language are not seen by this instance.
        /// </summary>
        protected readonly int _selectedDataLanguageId;
        protected readonly bool _useArticles;
        protected readonly bool _hasFoodFeature;

        /// <summary>
        /// Server function run once per chunk; it receives the whole shared configuration,
        /// including the temporarily rewritten selection.
        /// </summary>
        protected abstract NorrorelApiFunction CalculateCompareReportRowsFuntion { get; }
        public abstract string CompositionSheetTitle { get; }
        public abstract string QualitySheetTitle { get; }
        public abstract string PricesSheetTitle { get; }

        protected abstract void AddMainEntityColumns(DataTable sourceTable);
        protected abstract void AddMainEntityColumnCaptions(List<string> columnCaptions);
        protected abstract DataTable AddCompositionSourceTable();
        protected abstract DataTable AddQualitySourceTable();
        protected abstract DataTable AddPricesSourceTable();
        protected abstract List<string> AddCompositionColumnCaptions();
        protected abstract List<string> AddQualityColumnCaptions();
        protected abstract List<string> AddPricesColumnCaptions();

        protected abstract List<object[]> GenerateCompositionRows(TReportResult formulaCompareRows);
        protected abstract List<object[]> GenerateQualityRows(TReportResult formulaCompareRows);
        protected abstract List<object[]> GeneratePricesRows(TReportResult formulaCompareRows);

        /// <summary>
        /// Application settings and the Food feature permission are evaluated here once, so the
        /// flags reflect the state at construction time.
        /// </summary>
        public FormulaComparePreviewHelper(ViewModelBase viewModelBase, TSharedFormulaCompare sharedFormulaCompare)
        {
            ApplicationSettings applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            _viewModelBase = viewModelBase;
            _configuration = sharedFormulaCompare.Configuration;
            _sharedFormulaCompare = sharedFormulaCompare;
            _selectedDataLanguageId = _configuration.Settings.ReportLanguageId.Value;
            _useArticles = applicationSettings.UseArticles;
            _hasFoodFeature = _viewModelBase.Permissions.HasFeature(BestmixFeature.Food);
        }

        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
        {
            int chunkSize; //Saved to avoid huge memory consumption
            // A missing or non-numeric setting falls back to 20. With 45 selected ids and a size
            // of 20, Chunk yields groups of 20, 20 and 5, giving three server calls. A configured
            // value below 1 makes Chunk throw.
            if (!int.TryParse(ConfigurationAppSettings.Get("ChunkSizeSpreadsheetReports"), out chunkSize)) chunkSize = 20; //Default size if not found
            var formulaIds = new List<int>();
            NorrorelObservableCollection<int> selectedFormulaIds;
            // Product compare configurations keep their formulas in ObjectCollection3, and every
            // other configuration keeps them in ObjectCollection1.
            if (_configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductCompare.Name)
            {
                // formulaIds is a snapshot copy, needed because the live collection in
                // selectedFormulaIds is cleared and refilled per chunk below and must be restored
                // from this copy.
                formulaIds = _sharedFormulaCompare.Configuration.Selections.ObjectCollection3.EntityIds.ToList();
                selectedFormulaIds = _sharedFormulaCompare.Configuration.Selections.ObjectCollection3.EntityIds;
            }
            else {
                formulaIds = _sharedFormulaCompare.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
                selectedFormulaIds = _sharedFormulaCompare.Configuration.Selections.ObjectCollection1.EntityIds;

            }
                
            
            try
            {

                

                TReportResult reportCompareResult = null;

                // With no selected ids there is nothing to chunk, so one call is made with the
                // configuration unchanged.
                if (!formulaIds.Any()) { 
                     reportCompareResult = await GetCompareReportRowsResult();
                }
                else
                {

                    foreach (var formulaIdChunk in formulaIds.Chunk(chunkSize))
                    {
                        // The server function reads the selection from the configuration, so
                        // replacing its contents is how each call is limited to one chunk.
                        selectedFormulaIds.Clear();
                        foreach (var formulaId in formulaIdChunk)
                        {
                            selectedFormulaIds.Add(formulaId);
                        }

                        var chunkResult = await GetCompareReportRowsResult();

                        // The first chunk's result becomes the accumulator, and later chunks are
                        // appended to it in chunk order.
                        reportCompareResult = MergeReportCompareResult(reportCompareResult, chunkResult);
                    }

                 
                }

                return GenerateSpreadsheets(reportCompareResult);

            }
            finally
            {
                // Runs even when a call or merge throws, putting back the original ids in their
                // original order so the user's selection is not left holding only the last chunk.
                selectedFormulaIds.Clear();
                foreach (var id in formulaIds)
                {
                    selectedFormulaIds.Add(id);
                }
            }
            
        }

        private async Task<TReportResult> GetCompareReportRowsResult()
        {
            var result = await _viewModelBase.ExecuteFunction(CalculateCompareReportRowsFuntion, _sharedFormulaCompare.Configuration, null);
            // TypeNameHandling.All lets type names embedded in the JSON pick the concrete result
            // type, which MergeReportCompareResult relies on to recognise recipe-base results.
            TReportResult compareResult = result.Result.Json.FromJson<TReportResult>(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            });
            return compareResult;

        }

        /// <summary>
        /// Mutates and returns currentReportResult rather than building a new object. A null on
        /// either side returns the other argument unchanged.
        /// </summary>
        private static TReportResult MergeReportCompareResult(TReportResult currentReportResult, TReportResult nextReportResult)
        {
            if (currentReportResult == null)
                return nextReportResult;
            if (nextReportResult == null)
                return currentReportResult;

            ExtendList(currentReportResult.ReportFormulaCompareCompositionRows, nextReportResult.ReportFormulaCompareCompositionRows);
            ExtendList(currentReportResult.ReportFormulaCompareQualityRows, nextReportResult.ReportFormulaCompareQualityRows);
            ExtendList(currentReportResult.ReportFormulaComparePricesRows, nextReportResult.ReportFormulaComparePricesRows);


            // The extra consolidated, allergen, claim, external-constraint and declaration lists
            // are merged only when both results are the recipe-base type; otherwise only the three
            // common lists are combined.
            if (currentReportResult is CalculateRecipeBaseCompareReportRowsArg currentRecipeBaseCompareReportRowsArg &&
                nextReportResult is CalculateRecipeBaseCompareReportRowsArg nextRecipeBaseCompareReportRowsArg)
            {
                ExtendList(currentRecipeBaseCompareReportRowsArg.ReportFormulaCompareConsolidatedCompositionRows, nextRecipeBaseCompareReportRowsArg.ReportFormulaCompareConsolidatedCompositionRows);
                ExtendList(currentRecipeBaseCompareReportRowsArg.ReportFormulaCompareAllergensRows, nextRecipeBaseCompareReportRowsArg.ReportFormulaCompareAllergensRows);
                ExtendList(currentRecipeBaseCompareReportRowsArg.ReportFormulaCompareClaimsRows, nextRecipeBaseCompareReportRowsArg.ReportFormulaCompareClaimsRows);
                ExtendList(currentRecipeBaseCompareReportRowsArg.ReportFormulaCompareExternalConstraintRows, nextRecipeBaseCompareReportRowsArg.ReportFormulaCompareExternalConstraintRows);
                ExtendList(currentRecipeBaseCompareReportRowsArg.ReportFormulaCompareDeclarationRows, nextRecipeBaseCompareReportRowsArg.ReportFormulaCompareDeclarationRows);
            }

            return currentReportResult;
        }

        /// <summary>
        /// Does nothing when either list is null or the source is empty, so rows from a chunk are
        /// kept only if the accumulator already has a list for them.
        /// </summary>
        private static void ExtendList<T>(List<T> target, List<T> source)
        {
            if (target == null || source == null || source.Count == 0)
                return;

            target.AddRange(source);
        }

        /// <summary>
        /// Produces sheets in the fixed order composition, quality, prices. Each sheet gets a fresh
        /// table from the subclass before its rows are added.
        /// </summary>
        protected virtual List<NorrorelSpreadsheetSheet> GenerateSpreadsheets(TReportResult reportCompareResult)
        {
            var sheets = new List<NorrorelSpreadsheetSheet>();
            NorrorelSpreadsheetSheet compositionSheet = CreateCompositionSheet(CompositionSheetTitle);
            NorrorelSpreadsheetSheet qualitySheet = CreateQualitySheet(QualitySheetTitle);
            NorrorelSpreadsheetSheet pricesSheet = CreatePricesSheet(PricesSheetTitle);
            AddRows(reportCompareResult, compositionSheet.SourceTable, GenerateCompositionRows);
            AddRows(reportCompareResult, qualitySheet.SourceTable, GenerateQualityRows);
            AddRows(reportCompareResult, pricesSheet.SourceTable, GeneratePricesRows);
            sheets.Add(compositionSheet);
            sheets.Add(qualitySheet);
            sheets.Add(pricesSheet);
            return sheets;
        }

        
        /// <summary>
        /// Each object array from the generator becomes one row, with values matched to columns by
        /// position, so the generator's array layout must follow the column order of the subclass's
        /// table.
        /// </summary>
        protected void AddRows(TReportResult reportCompareResult, DataTable dataTable, Func<TReportResult, List<object[]>> rowsGenerator)
        {
            foreach (var item in rowsGenerator(reportCompareResult))
                dataTable.Rows.Add(item);

            // Price cells are blanked after the rows are added rather than omitted, so the columns
            // stay in the table and the sheet layout is unchanged for users without price
            // visibility.
            if (!_viewModelBase.ShowPrices)
            {
                if (dataTable.Columns.Contains("MaterialPrice"))
                {
                    ClearColumnValues(dataTable, "MaterialPrice");

                }

                if (dataTable.Columns.Contains("Price"))
                {
                    ClearColumnValues(dataTable, "Price");

                }

                if (dataTable.Columns.Contains("MaterialHistoricalPrice"))
                {
                    ClearColumnValues(dataTable, "MaterialHistoricalPrice");

                }
            }

        }


        /// <summary>
        /// Setting DBNull leaves the cell empty, which requires the column to allow nulls;
        /// DataColumn allows them by default.
        /// </summary>
        private void ClearColumnValues(DataTable dataTable, string columnName)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                row[columnName] = DBNull.Value;
            }
        }

        /// <summary>
        /// Columns are added only for the flags present, in the order article code and description,
        /// then material article code and description. AddArticleColumnCaptions must be called with
        /// the same flags so caption and column counts line up.
        /// </summary>
        protected void AddArticleColumns(DataTable sourceTable, ArticleFields articleFields = ArticleFields.CodeAndDescription)
        {
            if (articleFields.HasFlag(ArticleFields.CodeAndDescription))
            {
                sourceTable.Columns.Add("ArticleCode", typeof(string));
                sourceTable.Columns.Add("ArticleDescription", typeof(string));
            }

            if (articleFields.HasFlag(ArticleFields.MaterialCodeAndDescription))
            {
                sourceTable.Columns.Add("MaterialArticleCode", typeof(string));
                sourceTable.Columns.Add("MaterialArticleDescription", typeof(string));
            }
        }

        /// <summary>
        /// Mirrors AddArticleColumns in flag checks and order so each caption sits over its
        /// matching column.
        /// </summary>
        protected void AddArticleColumnCaptions(List<string> columnCaptions, ArticleFields articleFields = ArticleFields.CodeAndDescription)
        {
            if (articleFields.HasFlag(ArticleFields.CodeAndDescription))
            {
                columnCaptions.Add("Article code");
                columnCaptions.Add("Article description");
            }

            if (articleFields.HasFlag(ArticleFields.MaterialCodeAndDescription))
            {
                columnCaptions.Add("Material article code");
                columnCaptions.Add("Material article description");
            }
        }

        /// <summary>
        /// Calls the subclass hooks for the table and captions each time, so every sheet gets its
        /// own table instance.
        /// </summary>
        protected NorrorelSpreadsheetSheet CreateCompositionSheet(string title)
        {
            return new NorrorelSpreadsheetSheet()
            {
                SourceTable = AddCompositionSourceTable(),
                ColumnCaptions = AddCompositionColumnCaptions(),
                Title = title
            };
        }

        protected NorrorelSpreadsheetSheet CreateQualitySheet(string title)
        {
            return new NorrorelSpreadsheetSheet()
            {
                SourceTable = AddQualitySourceTable(),
                ColumnCaptions = AddQualityColumnCaptions(),
                Title = title
            };
        }

        protected NorrorelSpreadsheetSheet CreatePricesSheet(string title)
        {
            return new NorrorelSpreadsheetSheet()
            {
                SourceTable = AddPricesSourceTable(),
                ColumnCaptions = AddPricesColumnCaptions(),
                Title = title
            };
        }

        #region Captions

        /// <summary>
        /// Null by default, meaning no such sheet; subclasses that produce allergen or claim sheets
        /// override these titles.
        /// </summary>
        public virtual string AllergensSheetTitle => null;

        public virtual string ClaimsSheetTitle => null;

        #endregion Captions
    }
}
