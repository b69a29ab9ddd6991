/*
 * Builds the recipe version of the formula comparison preview. For each report sheet it defines
 * three things: a DataTable schema, a list of display captions, and a generator that turns
 * calculated compare-report rows into object arrays. These three parts are matched by position, so
 * for each sheet the column order, the caption order and the value order must agree. That includes
 * the optional article columns added when _useArticles is set. Row generators resolve recipes,
 * materials, nutrients, units, sites and articles through the API client's ListObjectCache and
 * render texts in _selectedDataLanguageId. The inherited fields _useArticles, _hasFoodFeature,
 * _configuration and _viewModelBase are only read here, never assigned.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare
{
    /// <summary>
    /// Binds the generic compare preview base to recipes. The shared compare state is
    /// SharedFormulaCompare, the cached list object is ListRecipe, and the calculated rows arrive
    /// as CalculateRecipeBaseCompareReportRowsArg. The base class calls the protected overrides
    /// below to build sheet schemas, captions and rows.
    /// </summary>
    public class RecipeComparePreviewHelper : RecipeBaseComparePreviewHelper<SharedFormulaCompare, ListRecipe, CalculateRecipeBaseCompareReportRowsArg>
    {
        /// <summary>
        /// Recipe-specific API function handed to the base class through this override. It is the
        /// calculation whose result later reaches the Generate...Rows methods as a
        /// CalculateRecipeBaseCompareReportRowsArg.
        /// </summary>
        protected override NorrorelApiFunction CalculateCompareReportRowsFuntion => ApiFunction.CalculateRecipeCompareReportRows;
        /// <summary>
        /// Sheet titles are fixed English literals, not localized through _selectedDataLanguageId.
        /// The three external sheets and the declaration sheet carry no "Recipe" prefix, unlike the
        /// other titles.
        /// </summary>
        public override string CompositionSheetTitle => "Recipe composition";
        public override string ConsolidatedCompositionSheetTitle => "Recipe consolidated composition";
        public override string QualitySheetTitle => "Recipe quality";
        public override string PricesSheetTitle => "Recipe prices";
        public override string ExternalSumSheetTitle => "External sum";
        public override string ExternalRatioSheetTitle => "External ratio";
        public override string ExternalCombinationSheetTitle => "External combination";
        public override string AllergensSheetTitle => "Recipe allergens";
        public override string ClaimsSheetTitle => "Recipe claims";
        public override string DeclarationSheetTitle => "Declaration";

        /// <summary>
        /// Adds no state of its own. The view model and shared compare object go straight to the
        /// base constructor, which supplies _viewModelBase and the other inherited fields used
        /// below.
        /// </summary>
        public RecipeComparePreviewHelper(ViewModelBase viewModelBase, SharedFormulaCompare sharedFormulaCompare) : base(viewModelBase, sharedFormulaCompare) { }

        #region Add source tables
        /// <summary>
        /// Adds the five recipe identity columns that every source table in this class starts with.
        /// The names must stay identical to those read and written in MainEntityColumnCombinedData.
        /// The int type of RecipeVersion must accept the DisplayVersion values the row generators
        /// put in that position.
        /// </summary>
        override protected void AddMainEntityColumns(DataTable sourceTable)
        {
            sourceTable.Columns.Add("RecipeCode", typeof(string));
            sourceTable.Columns.Add("RecipeDescription", typeof(string));
            sourceTable.Columns.Add("RecipeSite", typeof(string));
            sourceTable.Columns.Add("RecipeCustomer", typeof(string));
            sourceTable.Columns.Add("RecipeVersion", typeof(int));
        }

        /// <summary>
        /// Captions for the five identity columns, in the same order as AddMainEntityColumns. Every
        /// caption builder below calls this first, so captions line up with the leading table
        /// columns.
        /// </summary>
        override protected void AddMainEntityColumnCaptions(List<string> columnCaptions)
        {
            columnCaptions.Add("Recipe code");
            columnCaptions.Add("Recipe description");
            columnCaptions.Add("Recipe site");
            columnCaptions.Add("Recipe customer");
            columnCaptions.Add("Recipe version");
        }

        /// <summary>
        /// Copies the five identity values by column name from row into newRow. Both rows must
        /// belong to tables that contain these columns, otherwise the DataRow indexer throws
        /// ArgumentException. Values are copied as stored, including DBNull.
        /// </summary>
        override protected void MainEntityColumnCombinedData(DataRow newRow, DataRow row)
        {
            newRow["RecipeCode"] = row["RecipeCode"];
            newRow["RecipeDescription"] = row["RecipeDescription"];
            newRow["RecipeSite"] = row["RecipeSite"];
            newRow["RecipeCustomer"] = row["RecipeCustomer"];
            newRow["RecipeVersion"] = row["RecipeVersion"];
        }

        /// <summary>
        /// Composition sheet schema: identity columns, then ten material and amount columns, then
        /// the optional article block, then animal type, inclusion rate, four limits and the
        /// constraint type. GenerateCompositionRows fills values in exactly this order.
        /// </summary>
        override protected DataTable AddCompositionSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("MaterialCode", typeof(string));
            sourceDataTable.Columns.Add("MaterialDescription", typeof(string));
            sourceDataTable.Columns.Add("MaterialExtendedDescription", typeof(string));
            sourceDataTable.Columns.Add("MaterialSite", typeof(string));
            sourceDataTable.Columns.Add("MaterialCustomer", typeof(string));
            sourceDataTable.Columns.Add("MaterialVersion", typeof(int));
            sourceDataTable.Columns.Add("MaterialPrice", typeof(double));
            sourceDataTable.Columns.Add("Percentage", typeof(double));
            sourceDataTable.Columns.Add("IngoingWeight", typeof(double));
            sourceDataTable.Columns.Add("Batch", typeof(double));
            // Article columns are added only when _useArticles is set. The same flag gates the
            // article captions and the four article values in GenerateCompositionRows, so the
            // three places must test the same condition to keep column positions aligned.
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            // The column is named RecipeAnimalType whichever feature is active. Only its caption
            // switches to "Recipe product group" when _hasFoodFeature is set, so renaming the
            // column is unnecessary for food mode.
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            sourceDataTable.Columns.Add("InclusionRate", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("LowerLimit", typeof(double));
            sourceDataTable.Columns.Add("UpperLimit", typeof(double));
            sourceDataTable.Columns.Add("Type", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// Quality sheet schema. Nutrient, unit, type and value come before the optional article
        /// columns. Sequence, animal type, limits, target and the two alternative-site columns
        /// follow. GenerateQualityRows must emit values in the same positions.
        /// </summary>
        override protected DataTable AddQualitySourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("NutrientCode", typeof(string));
            sourceDataTable.Columns.Add("NutrientDescription", typeof(string));
            sourceDataTable.Columns.Add("Unit", typeof(string));
            sourceDataTable.Columns.Add("Type", typeof(string));
            sourceDataTable.Columns.Add("Value", typeof(double));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("Sequence", typeof(int));
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            sourceDataTable.Columns.Add("InclusionRate", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("LowerLimit", typeof(double));
            sourceDataTable.Columns.Add("UpperLimit", typeof(double));
            sourceDataTable.Columns.Add("Target", typeof(double));
            sourceDataTable.Columns.Add("AlternativeSiteValue", typeof(double));
            sourceDataTable.Columns.Add("AlternativeSiteDescription", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// Prices sheet schema: identity columns, one Price column, optional article code and
        /// description, then animal type. It matches the value order in GeneratePricesRows.
        /// </summary>
        override protected DataTable AddPricesSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("Price", typeof(double));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// External sum sheet schema. Unlike composition and quality, RecipeAnimalType sits before
        /// the article columns here. GenerateExternalSumRows adds the animal type value before the
        /// article values to match.
        /// </summary>
        override protected DataTable AddExternalSumSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("SumCode", typeof(string));
            sourceDataTable.Columns.Add("SumDescription", typeof(string));
            sourceDataTable.Columns.Add("SumExtendedDescription", typeof(string));
            sourceDataTable.Columns.Add("Percentage", typeof(double));
            sourceDataTable.Columns.Add("IngoingWeight", typeof(double));
            sourceDataTable.Columns.Add("Batch", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("LowerLimit", typeof(double));
            sourceDataTable.Columns.Add("UpperLimit", typeof(double));
            sourceDataTable.Columns.Add("Type", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// External ratio sheet schema. It has the same layout as the sum sheet but without
        /// Percentage and Batch, leaving IngoingWeight as the only amount column.
        /// GenerateExternalRatioRows follows this order.
        /// </summary>
        override protected DataTable AddExternalRatioSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("RatioCode", typeof(string));
            sourceDataTable.Columns.Add("RatioDescription", typeof(string));
            sourceDataTable.Columns.Add("RatioExtendedDescription", typeof(string));
            sourceDataTable.Columns.Add("IngoingWeight", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("LowerLimit", typeof(double));
            sourceDataTable.Columns.Add("UpperLimit", typeof(double));
            sourceDataTable.Columns.Add("Type", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// External combination sheet schema. Code and description columns are followed by an int
        /// IngredientsUsed count and only Minimum and Maximum, with no lower or upper limit or type
        /// columns.
        /// </summary>
        override protected DataTable AddExternalCombinationSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("CombinationCode", typeof(string));
            sourceDataTable.Columns.Add("CombinationDescription", typeof(string));
            sourceDataTable.Columns.Add("CombinationExtendedDescription", typeof(string));
            sourceDataTable.Columns.Add("IngredientsUsed", typeof(int));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            return sourceDataTable;
        }

        /// <summary>
        /// Declaration sheet schema: identity columns, animal type, optional article columns, then
        /// the declaration layout fields. Priority1 to Priority5 are int columns, so the values
        /// GenerateDeclarationRows puts there must convert to int.
        /// </summary>
        override protected DataTable AddDeclarationSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription);
            }
            sourceDataTable.Columns.Add("LayoutComponent", typeof(string));
            sourceDataTable.Columns.Add("DeclarationIngredientDescription", typeof(string));
            sourceDataTable.Columns.Add("Value", typeof(double));
            sourceDataTable.Columns.Add("Target", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("PercentRehydrated", typeof(double));
            sourceDataTable.Columns.Add("PercentNonWater", typeof(double));
            sourceDataTable.Columns.Add("NonWaterRehydratedMinimum", typeof(double));
            sourceDataTable.Columns.Add("NonWaterRehydratedMaximum", typeof(double));
            sourceDataTable.Columns.Add("PercentNonWaterValue", typeof(double));
            sourceDataTable.Columns.Add("NonWaterValueMinimum", typeof(double));
            sourceDataTable.Columns.Add("NonWaterValueMaximum", typeof(double));
            sourceDataTable.Columns.Add("Priority1", typeof(int));
            sourceDataTable.Columns.Add("Priority2", typeof(int));
            sourceDataTable.Columns.Add("Priority3", typeof(int));
            sourceDataTable.Columns.Add("Priority4", typeof(int));
            sourceDataTable.Columns.Add("Priority5", typeof(int));
            return sourceDataTable;
        }

        /// <summary>
        /// Composition captions, one per column of AddCompositionSourceTable and in the same order.
        /// Adding or moving a column there needs the matching change here and in
        /// GenerateCompositionRows.
        /// </summary>
        override protected List<string> AddCompositionColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add("Material code");
            sourceColumnCaptions.Add("Material description");
            sourceColumnCaptions.Add("Material extended description");
            sourceColumnCaptions.Add("Material site");
            sourceColumnCaptions.Add("Material customer");
            sourceColumnCaptions.Add("Material version");
            sourceColumnCaptions.Add("Material price");
            // The "%" caption labels the Percentage column; "Ingoing weight (IW)" labels
            // IngoingWeight.
            sourceColumnCaptions.Add("%");
            sourceColumnCaptions.Add("Ingoing weight (IW)");
            sourceColumnCaptions.Add("Batch");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            // One caption serves both modes. With _hasFoodFeature it reads "Recipe product group",
            // otherwise "Recipe animal type", while the underlying column and value stay the same.
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            sourceColumnCaptions.Add("Inclusion rate");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("Lower limit");
            sourceColumnCaptions.Add("Upper limit");
            sourceColumnCaptions.Add("Type");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// External sum captions. Animal type comes before the article captions here, mirroring
        /// AddExternalSumSourceTable rather than the composition layout.
        /// </summary>
        override protected List<string> AddExternalSumColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add("Sum code");
            sourceColumnCaptions.Add("Sum description");
            sourceColumnCaptions.Add("Sum extended description");
            sourceColumnCaptions.Add("%");
            sourceColumnCaptions.Add("Ingoing weight (IW)");
            sourceColumnCaptions.Add("Batch");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("Lower limit");
            sourceColumnCaptions.Add("Upper limit");
            sourceColumnCaptions.Add("Type");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// External ratio captions, aligned with AddExternalRatioSourceTable. There are no "%" or
        /// "Batch" captions because the ratio table has no such columns.
        /// </summary>
        override protected List<string> AddExternalRatioColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add("Ratio code");
            sourceColumnCaptions.Add("Ratio description");
            sourceColumnCaptions.Add("Ratio extended description");
            sourceColumnCaptions.Add("Ingoing weight (IW)");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("Lower limit");
            sourceColumnCaptions.Add("Upper limit");
            sourceColumnCaptions.Add("Type");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// External combination captions, aligned with AddExternalCombinationSourceTable and ending
        /// with Minimum and Maximum.
        /// </summary>
        override protected List<string> AddExternalCombinationColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add("Combination code");
            sourceColumnCaptions.Add("Combination description");
            sourceColumnCaptions.Add("Combination extended description");
            sourceColumnCaptions.Add("Ingredients used");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// Declaration captions, aligned one to one with AddDeclarationSourceTable, including the
        /// five priority columns.
        /// </summary>
        override protected List<string> AddDeclarationColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add("Layout component");
            sourceColumnCaptions.Add("Declaration ingredient description");
            sourceColumnCaptions.Add("Value");
            sourceColumnCaptions.Add("Target");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("% rehydrated");
            sourceColumnCaptions.Add("% non-water");
            sourceColumnCaptions.Add("Non-water rehydrated minimum");
            sourceColumnCaptions.Add("Non-water rehydrated maximum");
            sourceColumnCaptions.Add("% non-water value");
            sourceColumnCaptions.Add("Non-water value minimum");
            sourceColumnCaptions.Add("Non-water value maximum");
            sourceColumnCaptions.Add("Priority 1");
            sourceColumnCaptions.Add("Priority 2");
            sourceColumnCaptions.Add("Priority 3");
            sourceColumnCaptions.Add("Priority 4");
            sourceColumnCaptions.Add("Priority 5");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// Quality captions. Nutrient, unit, type and value come before the optional article
        /// captions, matching AddQualitySourceTable. "Value (alternative site)" and "Alternative
        /// site" label the last two columns.
        /// </summary>
        override protected List<string> AddQualityColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add("Nutrient code");
            sourceColumnCaptions.Add("Nutrient description");
            sourceColumnCaptions.Add("Unit");
            sourceColumnCaptions.Add("Type");
            sourceColumnCaptions.Add("Value");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add("Sequence");
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            sourceColumnCaptions.Add("Inclusion rate");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("Lower limit");
            sourceColumnCaptions.Add("Upper limit");
            sourceColumnCaptions.Add("Target");
            sourceColumnCaptions.Add("Value (alternative site)");
            sourceColumnCaptions.Add("Alternative site");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// Prices captions: identity, "Price", optional article captions, then the animal type or
        /// product group caption.
        /// </summary>
        override protected List<string> AddPricesColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add("Price");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription);
            }
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            return sourceColumnCaptions;
        }

        /// <summary>
        /// Consolidated composition schema. Compared with the composition table it has no
        /// MaterialSite, MaterialVersion or MaterialPrice columns, so
        /// GenerateConsolidatedCompositionRows adds three fewer material values.
        /// </summary>
        override protected DataTable CreateConsolidatedCompositionSourceTable()
        {
            var sourceDataTable = new DataTable();
            AddMainEntityColumns(sourceDataTable);
            sourceDataTable.Columns.Add("MaterialCode", typeof(string));
            sourceDataTable.Columns.Add("MaterialDescription", typeof(string));
            sourceDataTable.Columns.Add("MaterialExtendedDescription", typeof(string));
            sourceDataTable.Columns.Add("MaterialCustomer", typeof(string));
            sourceDataTable.Columns.Add("Percentage", typeof(double));
            sourceDataTable.Columns.Add("IngoingWeight", typeof(double));
            sourceDataTable.Columns.Add("Batch", typeof(double));
            if (_useArticles)
            {
                AddArticleColumns(sourceDataTable, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            sourceDataTable.Columns.Add("RecipeAnimalType", typeof(string));
            sourceDataTable.Columns.Add("InclusionRate", typeof(double));
            sourceDataTable.Columns.Add("Minimum", typeof(double));
            sourceDataTable.Columns.Add("Maximum", typeof(double));
            sourceDataTable.Columns.Add("LowerLimit", typeof(double));
            sourceDataTable.Columns.Add("UpperLimit", typeof(double));
            sourceDataTable.Columns.Add("Type", typeof(string));
            return sourceDataTable;
        }

        /// <summary>
        /// Consolidated composition captions, aligned with
        /// CreateConsolidatedCompositionSourceTable, including the two-part article caption block.
        /// </summary>
        override protected List<string> CreateConsolidatedCompositionColumnCaptions()
        {
            List<string> sourceColumnCaptions = new List<string>();
            AddMainEntityColumnCaptions(sourceColumnCaptions);
            sourceColumnCaptions.Add("Material code");
            sourceColumnCaptions.Add("Material description");
            sourceColumnCaptions.Add("Material extended description");
            sourceColumnCaptions.Add("Material customer");
            sourceColumnCaptions.Add("%");
            sourceColumnCaptions.Add("Ingoing weight (IW)");
            sourceColumnCaptions.Add("Batch");
            if (_useArticles)
            {
                AddArticleColumnCaptions(sourceColumnCaptions, ArticleFields.CodeAndDescription | ArticleFields.MaterialCodeAndDescription);
            }
            sourceColumnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            sourceColumnCaptions.Add("Inclusion rate");
            sourceColumnCaptions.Add("Minimum");
            sourceColumnCaptions.Add("Maximum");
            sourceColumnCaptions.Add("Lower limit");
            sourceColumnCaptions.Add("Upper limit");
            sourceColumnCaptions.Add("Type");
            return sourceColumnCaptions;
        }
        #endregion

        #region Generate rows
        /// <summary>
        /// Turns each calculated composition row into one object array. Values are added
        /// positionally: five recipe values, ten material and amount values, four article values
        /// when _useArticles is set, then seven recipe and limit values, matching
        /// AddCompositionSourceTable.
        /// </summary>
        override protected List<object[]> GenerateCompositionRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            // The argument is cast to CalculateFormulaCompareReportRowsArg to reach the
            // composition list. Passing an argument of another runtime type throws
            // InvalidCastException before any row is built.
            List<ReportFormulaCompareCompositionRow> reportRecipeCompareCompositionRows = ((CalculateFormulaCompareReportRowsArg)recipeBaseCompareRows).ReportFormulaCompareCompositionRows;
            var sourceRows = new List<object[]>();
            // One buffer list is reused for all rows. Each row is copied out with ToArray before
            // Clear, so the stored arrays stay intact; clearing before the copy would store empty
            // rows.
            var row = new List<object>();
            foreach (ReportFormulaCompareCompositionRow reportRecipeCompareCompositionRow in reportRecipeCompareCompositionRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareCompositionRow.FormulaId);
                // Materials can be of different domain types. The row's MaterialTypeName selects
                // the list object type to fetch, and the result must implement IMaterial or the
                // cast throws.
                var material = (IMaterial)_viewModelBase.ApiClient.ListObjectCache.Get(NorrorelDomainType.GetByName(reportRecipeCompareCompositionRow.MaterialTypeName).ListObjectType, reportRecipeCompareCompositionRow.MaterialId);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);
                row.Add(material.Code);
                // A non-null OverlayDescription from the report row replaces the material's own
                // description. Otherwise the material description is shown in the selected data
                // language.
                row.Add(reportRecipeCompareCompositionRow.OverlayDescription ?? material.Description.GetText(_selectedDataLanguageId));
                row.Add(material.ExtendedDescription.GetText(_selectedDataLanguageId));
                // Site, customer and version are taken only from materials that implement
                // IHasSite, IHasCustomer or IHasVersion. For other material types the cell
                // receives null, but the position is still filled.
                row.Add((material as IHasSite)?.Site.Description.GetText(_selectedDataLanguageId));
                row.Add((material as IHasCustomer)?.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add((material as IHasVersion)?.DisplayVersion);
                // When prices are hidden, a null is still added so the following Percentage,
                // IngoingWeight and Batch values keep their column positions.
                if (_viewModelBase.ShowPrices)
                {
                    row.Add(reportRecipeCompareCompositionRow.MaterialPrice);
                }
                else
                {
                    row.Add(null);
                }
                row.Add(reportRecipeCompareCompositionRow.Percentage);
                row.Add(reportRecipeCompareCompositionRow.Weight);
                row.Add(reportRecipeCompareCompositionRow.Batch);
                // Exactly four values are added here: the recipe article code and description,
                // then the material article code and description. They fill the article columns
                // created for CodeAndDescription | MaterialCodeAndDescription.
                if (_useArticles)
                {
                    // The material article is looked up only when the material implements
                    // IHasArticle and has an ArticleId. Otherwise materialArticle stays null and
                    // both material article cells are null.
                    var articleId = (material as IHasArticle)?.ArticleId;
                    var materialArticle = articleId != null ? _viewModelBase.ApiClient.ListObjectCache.Get<ListArticle>(articleId.Value) : null;
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                    row.Add(materialArticle?.Code);
                    row.Add(materialArticle?.Description?.GetText(_selectedDataLanguageId));
                }
                // The animal type description is null when the recipe has no animal type. The same
                // value feeds the product group caption in food mode.
                row.Add((formula.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.VisualInclusionRate);
                row.Add(reportRecipeCompareCompositionRow.Minimum);
                row.Add(reportRecipeCompareCompositionRow.Maximum);
                row.Add(reportRecipeCompareCompositionRow.LowerLimit);
                row.Add(reportRecipeCompareCompositionRow.UpperLimit);
                row.Add(reportRecipeCompareCompositionRow.ConstraintTypeDisplayValue);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Turns calculated quality rows into object arrays in the order of AddQualitySourceTable.
        /// The recipe, nutrient and unit are resolved per row, and the alternative site text is
        /// computed once.
        /// </summary>
        override protected List<object[]> GenerateQualityRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            // Like the composition generator, this requires the argument to be a
            // CalculateFormulaCompareReportRowsArg at run time.
            List<ReportFormulaCompareQualityRow> reportRecipeCompareQualityRows = ((CalculateFormulaCompareReportRowsArg)recipeBaseCompareRows).ReportFormulaCompareQualityRows;
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            ListNutrient nutrient = null;
            ListUnit unit = null;
            // Resolved once before the loop: the description of the configured alternative site,
            // or an empty string when CalculateAnalysisValuesForAlternativeSiteId is null. Every
            // row gets the same text in its last column.
            string altSiteDescription = _configuration.Settings.CalculateAnalysisValuesForAlternativeSiteId != null ? _viewModelBase.ApiClient.ListObjectCache.Get<ListSite>(_configuration.Settings.CalculateAnalysisValuesForAlternativeSiteId.Value).DescriptionOrNoDescription : string.Empty;

            // The foreach casts each element of the ReportFormulaCompareQualityRow list to
            // ReportRecipeCompareQualityRow. Every item must be of that runtime type or the loop
            // throws InvalidCastException.
            foreach (ReportRecipeCompareQualityRow reportRecipeComparePivotQualityRow in reportRecipeCompareQualityRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeComparePivotQualityRow.FormulaId);
                // The last nutrient is kept and refetched only when the row's NutrientId differs.
                // For nutrient ids 7, 7, 9 in consecutive rows, that is two cache lookups instead
                // of three. On the first row nutrient is null, so the comparison forces a lookup.
                if (nutrient?.Id != reportRecipeComparePivotQualityRow.NutrientId)
                {
                    nutrient = _viewModelBase.ApiClient.ListObjectCache.Get<ListNutrient>(reportRecipeComparePivotQualityRow.NutrientId);
                }
                // The unit uses the same last-value caching as the nutrient. Rows grouped by unit
                // therefore cost one lookup per change of UnitId.
                if (unit?.Id != reportRecipeComparePivotQualityRow.UnitId)
                {
                    unit = _viewModelBase.ApiClient.ListObjectCache.Get<ListUnit>(reportRecipeComparePivotQualityRow.UnitId);
                }
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);
                row.Add(nutrient.Code);
                row.Add(nutrient.Description.GetText(_selectedDataLanguageId));
                row.Add(unit.Description.GetText(_selectedDataLanguageId));
                row.Add(reportRecipeComparePivotQualityRow.Type);
                row.Add(reportRecipeComparePivotQualityRow.Value);
                // Two article values, the recipe article code and description, are added only with
                // _useArticles. They match the CodeAndDescription article columns of the quality
                // table.
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(reportRecipeComparePivotQualityRow.Sequence);
                row.Add((formula.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.VisualInclusionRate);
                row.Add(reportRecipeComparePivotQualityRow.Minimum);
                row.Add(reportRecipeComparePivotQualityRow.Maximum);
                row.Add(reportRecipeComparePivotQualityRow.LowerLimit);
                row.Add(reportRecipeComparePivotQualityRow.UpperLimit);
                row.Add(reportRecipeComparePivotQualityRow.Target);
                row.Add(reportRecipeComparePivotQualityRow.AlternativeSiteValue);
                // The same alternative site description computed before the loop is repeated on
                // each row, next to that row's AlternativeSiteValue.
                row.Add(altSiteDescription);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds price rows: five recipe identity values, the calculated Price, optional recipe
        /// article code and description, then the animal type description. This matches
        /// AddPricesSourceTable.
        /// </summary>
        override protected List<object[]> GeneratePricesRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            // The prices list is also reached through the CalculateFormulaCompareReportRowsArg
            // cast, so the same runtime type requirement applies.
            List<ReportFormulaComparePricesRow> reportRecipeComparePricesRows = ((CalculateFormulaCompareReportRowsArg)recipeBaseCompareRows).ReportFormulaComparePricesRows;
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            foreach (ReportFormulaComparePricesRow reportRecipeComparePivotPricesRow in reportRecipeComparePricesRows)
            {
                var formula = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeComparePivotPricesRow.FormulaId);
                row.Add(formula.Code);
                row.Add(formula.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(formula.DisplayVersion);
                row.Add(reportRecipeComparePivotPricesRow.Price);
                if (_useArticles)
                {
                    row.Add(formula.Article?.Code);
                    row.Add(formula.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add((formula.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds consolidated composition rows from the consolidated list on the argument itself,
        /// without a cast. The limit columns take the Consolidated... values instead of the plain
        /// row limits.
        /// </summary>
        override protected List<object[]> GenerateConsolidatedCompositionRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            List<ReportRecipeBaseCompareConsolidatedCompositionRow> reportRecipeCompareConsolidatedCompositionRows =
                recipeBaseCompareRows.ReportFormulaCompareConsolidatedCompositionRows;
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            // With no report language configured, an empty list is returned and no rows are
            // generated, even if consolidated rows were calculated. The check happens before any
            // cache lookup.
            if (_configuration.Settings.ReportLanguageId == null)
            {
                return sourceRows;
            }
            foreach (ReportRecipeBaseCompareConsolidatedCompositionRow reportRecipeCompareConsolidatedCompositionRow in reportRecipeCompareConsolidatedCompositionRows)
            {
                var recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareConsolidatedCompositionRow.FormulaId);
                // Consolidated materials are always fetched as ListIngredient, unlike the
                // composition sheet, which resolves the type from MaterialTypeName. The material
                // customer and article are then read directly from the ingredient.
                var material = _viewModelBase.ApiClient.ListObjectCache.Get<ListIngredient>(reportRecipeCompareConsolidatedCompositionRow.MaterialId);
                row.Add(recipe.Code);
                row.Add(recipe.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.DisplayVersion);
                row.Add(material.Code);
                // As in composition, a non-null OverlayDescription takes precedence over the
                // ingredient description.
                row.Add(reportRecipeCompareConsolidatedCompositionRow.OverlayDescription ?? material.Description.GetText(_selectedDataLanguageId));
                row.Add(material.ExtendedDescription.GetText(_selectedDataLanguageId));
                row.Add(material.Customer.Description.GetText(_selectedDataLanguageId));
                row.Add(reportRecipeCompareConsolidatedCompositionRow.Percentage);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.Weight);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.Batch);
                // Four article values are added here as in composition: the recipe article, then
                // the ingredient article, each as code and description. This matches the combined
                // article flags used for this table.
                if (_useArticles)
                {
                    row.Add(recipe.Article?.Code);
                    row.Add(recipe.Article?.Description?.GetText(_selectedDataLanguageId));
                    row.Add(material.Article?.Code);
                    row.Add(material.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add((recipe.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.VisualInclusionRate);
                // The consolidated limits fill the Minimum, Maximum, LowerLimit and UpperLimit
                // columns, followed by the constraint type display value in the Type column.
                row.Add(reportRecipeCompareConsolidatedCompositionRow.ConsolidatedMinimum);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.ConsolidatedMaximum);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.ConsolidatedLowerLimit);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.ConsolidatedUpperLimit);
                row.Add(reportRecipeCompareConsolidatedCompositionRow.ConstraintTypeDisplayValue);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds the external sum sheet from the shared external constraint rows. Only rows of the
        /// sum type are used; the ratio and combination sheets take the other types from the same
        /// list.
        /// </summary>
        override protected List<object[]> GenerateExternalSumRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            // Rows are selected by comparing ExternalConstraintTypeName with the Name of the Sum
            // constraint type. Rows whose name matches none of the three handled types appear on
            // no external sheet.
            List<ReportFormulaCompareExternalConstraintRow> reportRecipeCompareExternalConstraintSumRows =
                recipeBaseCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x =>
                    x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name).ToList();
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            foreach (ReportFormulaCompareExternalConstraintRow reportRecipeCompareExternalConstraintSumRow in
                     reportRecipeCompareExternalConstraintSumRows)
            {
                var recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareExternalConstraintSumRow.FormulaId);
                row.Add(recipe.Code);
                row.Add(recipe.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.DisplayVersion);
                // The animal type value is added before the article values, matching the external
                // sum table, where RecipeAnimalType precedes the article columns.
                row.Add((recipe.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    row.Add(recipe.Article?.Code);
                    row.Add(recipe.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                // Code and descriptions come straight from the report row as already rendered
                // text, not via GetText. They do not depend on _selectedDataLanguageId here.
                row.Add(reportRecipeCompareExternalConstraintSumRow.Code);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Description);
                row.Add(reportRecipeCompareExternalConstraintSumRow.ExtendedDescription);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Percentage);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Weight);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Batch);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Minimum);
                row.Add(reportRecipeCompareExternalConstraintSumRow.Maximum);
                row.Add(reportRecipeCompareExternalConstraintSumRow.LowerLimit);
                row.Add(reportRecipeCompareExternalConstraintSumRow.UpperLimit);
                row.Add(reportRecipeCompareExternalConstraintSumRow.ConstraintTypeDisplayValue);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds the external ratio sheet from the same constraint list, keeping only rows whose
        /// type name equals the Ratio type's Name. Values follow AddExternalRatioSourceTable.
        /// </summary>
        override protected List<object[]> GenerateExternalRatioRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            List<ReportFormulaCompareExternalConstraintRow> reportRecipeCompareExternalConstraintRatioRows =
                recipeBaseCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x =>
                    x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name).ToList();
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            foreach (ReportFormulaCompareExternalConstraintRow reportRecipeCompareExternalConstraintRatioRow in reportRecipeCompareExternalConstraintRatioRows)
            {
                var recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareExternalConstraintRatioRow.FormulaId);
                row.Add(recipe.Code);
                row.Add(recipe.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.DisplayVersion);
                row.Add((recipe.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    row.Add(recipe.Article?.Code);
                    row.Add(recipe.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(reportRecipeCompareExternalConstraintRatioRow.Code);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.Description);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.ExtendedDescription);
                // The ratio sheet carries only Weight as its amount value. Percentage and Batch
                // from the report row are not used, matching the ratio table's columns.
                row.Add(reportRecipeCompareExternalConstraintRatioRow.Weight);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.Minimum);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.Maximum);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.LowerLimit);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.UpperLimit);
                row.Add(reportRecipeCompareExternalConstraintRatioRow.ConstraintTypeDisplayValue);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds the external combination sheet from constraint rows whose type name equals the
        /// Comb type's Name. IngredientsUsed fills the int column and only Minimum and Maximum
        /// follow.
        /// </summary>
        override protected List<object[]> GenerateExternalCombinationRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            List<ReportFormulaCompareExternalConstraintRow> reportRecipeCompareExternalConstraintCombinationRows =
                recipeBaseCompareRows.ReportFormulaCompareExternalConstraintRows.Where(x =>
                    x.ExternalConstraintTypeName == BestmixExternalMaterialConstraintType.Comb.Name).ToList();
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            foreach (ReportFormulaCompareExternalConstraintRow reportRecipeCompareExternalConstraintCombinationRow in reportRecipeCompareExternalConstraintCombinationRows)
            {
                var recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareExternalConstraintCombinationRow.FormulaId);
                row.Add(recipe.Code);
                row.Add(recipe.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.DisplayVersion);
                row.Add((recipe.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    row.Add(recipe.Article?.Code);
                    row.Add(recipe.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.Code);
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.Description);
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.ExtendedDescription);
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.IngredientsUsed);
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.Minimum);
                row.Add(reportRecipeCompareExternalConstraintCombinationRow.Maximum);
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }

        /// <summary>
        /// Builds declaration rows directly from the argument's declaration list, with no cast and
        /// no filtering. Each report row yields one array in the order of
        /// AddDeclarationSourceTable.
        /// </summary>
        override protected List<object[]> GenerateDeclarationRows(CalculateRecipeBaseCompareReportRowsArg recipeBaseCompareRows)
        {
            var sourceRows = new List<object[]>();
            var row = new List<object>();
            foreach (ReportFormulaCompareDeclarationRow reportRecipeCompareDeclarationRow in recipeBaseCompareRows.ReportFormulaCompareDeclarationRows)
            {
                var recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(reportRecipeCompareDeclarationRow.FormulaId);
                row.Add(recipe.Code);
                row.Add(recipe.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Site?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.Customer?.Description.GetText(_selectedDataLanguageId));
                row.Add(recipe.DisplayVersion);
                row.Add((recipe.AnimalType)?.Description.GetText(_selectedDataLanguageId));
                if (_useArticles)
                {
                    row.Add(recipe.Article?.Code);
                    row.Add(recipe.Article?.Description?.GetText(_selectedDataLanguageId));
                }
                // The layout component is written as its display value, a text, into the string
                // LayoutComponent column. The numeric declaration fields follow in table order,
                // ending with the five priorities.
                row.Add(reportRecipeCompareDeclarationRow.LayoutComponentDisplayValue);
                row.Add(reportRecipeCompareDeclarationRow.DeclarationIngredientDescription);
                row.Add(reportRecipeCompareDeclarationRow.Value);
                row.Add(reportRecipeCompareDeclarationRow.Target);
                row.Add(reportRecipeCompareDeclarationRow.Minimum);
                row.Add(reportRecipeCompareDeclarationRow.Maximum);
                row.Add(reportRecipeCompareDeclarationRow.PercentRehydrated);
                row.Add(reportRecipeCompareDeclarationRow.PercentNonWater);
                row.Add(reportRecipeCompareDeclarationRow.NonWaterRehydratedMinimum);
                row.Add(reportRecipeCompareDeclarationRow.NonWaterRehydratedMaximum);
                row.Add(reportRecipeCompareDeclarationRow.PercentNonWaterValue);
                row.Add(reportRecipeCompareDeclarationRow.NonWaterValueMinimum);
                row.Add(reportRecipeCompareDeclarationRow.NonWaterValueMaximum);
                row.Add(reportRecipeCompareDeclarationRow.Priority1);
                row.Add(reportRecipeCompareDeclarationRow.Priority2);
                row.Add(reportRecipeCompareDeclarationRow.Priority3);
                row.Add(reportRecipeCompareDeclarationRow.Priority4);
                row.Add(reportRecipeCompareDeclarationRow.Priority5);
                // Same snapshot-then-clear pattern as the other generators: ToArray must run
                // before Clear so each stored row keeps its values.
                sourceRows.Add(row.ToArray());
                row.Clear();
            }
            return sourceRows;
        }
        #endregion
    }
}
