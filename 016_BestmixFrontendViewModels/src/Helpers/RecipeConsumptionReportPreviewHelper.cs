/*
 * Turns the user's recipe or active-product selection into the sheets of a material consumption
 * report preview. The constructor reads the report language, the composition display mode and the
 * food feature once, and every later step branches on these values. CreateDataSheets builds
 * (recipe, product) pairs from the selection according to the display mode. It splits them into
 * batches of 250 and starts one backend calculation per batch through
 * CalculateMaterialConsumptionReportRows, where a shared SemaphoreSlim caps how many run at once.
 * It then merges the batch results, computes percentage shares and passes the row lists to three
 * sheet builders, each of which fills a DataTable whose columns, row values and captions must line
 * up position by position.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Customer = Bestmix.Domain.DomainObjects.Customer;
using Site = Bestmix.Domain.DomainObjects.Site;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Holds no mutable state after construction, so CreateDataSheets reads only the fields set
    /// here plus the shared configuration.
    /// </summary>
    public class RecipeConsumptionReportPreviewHelper
    {
        /// <summary>
        /// Used both to run the backend function and to query feature permissions.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;
        /// <summary>
        /// Supplies the report configuration, the selections and the included ingredient, recipe
        /// and product id lists that are forwarded with every batch.
        /// </summary>
        private readonly ISharedRecipeConsumption _sharedRecipeConsumption;

        /// <summary>
        /// Language id passed to every GetText call, so all descriptions in all sheets appear in
        /// one language.
        /// </summary>
        private readonly int _selectedDataLanguageId;
        private readonly bool _showPrices;
        /// <summary>
        /// Three mode flags compared against the configured display type name; if the name matches
        /// none of them, all three stay false and CreateDataSheets selects no formulas.
        /// </summary>
        private readonly bool _compositionDisplayRecipesAndActiveProduct;
        private readonly bool _compositionDisplayActiveProduct;
        private readonly bool _compositionDisplayRecipes;
        /// <summary>
        /// Only affects a caption: the same RecipeAnimalType column is labelled as product group
        /// when the food feature is present.
        /// </summary>
        private readonly bool _hasFoodFeature;

        public RecipeConsumptionReportPreviewHelper(ViewModelBase viewModelBase,
            ISharedRecipeConsumption sharedRecipeConsumption, bool showPrices)
        {
            this._viewModelBase = viewModelBase;
            _sharedRecipeConsumption = sharedRecipeConsumption;

            // Precondition: ReportLanguageId must have a value, otherwise reading Value throws
            // InvalidOperationException while constructing the helper.
            _selectedDataLanguageId = sharedRecipeConsumption.Configuration.Settings.ReportLanguageId!.Value;
            _showPrices = showPrices;

            var compositionDisplayType = _sharedRecipeConsumption.Configuration.Settings.RecipeCompositionDisplayTypeName;

            // Each flag compares the setting against one display type's Name, so the setting is
            // matched by its name string.
            _compositionDisplayRecipesAndActiveProduct = compositionDisplayType == BestmixRecipeCompositionDisplayType.RecipeAndActiveProduct.Name;
            _compositionDisplayActiveProduct = compositionDisplayType == BestmixRecipeCompositionDisplayType.ActiveProduct.Name;
            _compositionDisplayRecipes = compositionDisplayType == BestmixRecipeCompositionDisplayType.Recipe.Name;

            _hasFoodFeature = _viewModelBase.Permissions.HasFeature(BestmixFeature.Food);
        }

        /// <summary>
        /// Entry point: gathers the selected formulas, runs the batched backend calculation and
        /// returns the finished sheets. The order of the result is summary, recipe prices, raw
        /// data.
        /// </summary>
        public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
        {
            // The thread pool's minimum worker-thread count is reused as the maximum number of
            // batch calculations allowed to run concurrently.
            ThreadPool.GetMinThreads(out var wt, out var _);
            // Example: 600 selected formulas give three batches of 250, 250 and 100 entries.
            var batchSize = 250;

            // The selection carries both plain entity ids (used as recipe ids) and the matching
            // list objects (used to find each recipe's active product).
            var entityIds = _sharedRecipeConsumption.Configuration.Selections.ObjectCollection1;

            // Each entry holds either a recipe id or a product id, with the other slot set to 0;
            // later steps treat 0 as "absent" and filter it out.
            var selectedFormulas = new List<(int RecipeId, int ProductId)>();

            // Add all selected recipes (Recipe)
            if (_compositionDisplayRecipes)
            {
                // Recipe mode: each selected id becomes (recipeId, 0).
                selectedFormulas.AddRange(entityIds.EntityIds.Select((recipeId) => (recipeId, 0)));
            }
            // Add all selected active-products (ActiveProduct)
            else if (_compositionDisplayActiveProduct)
            {
                // Active-product mode: recipes without an active product are skipped, and two
                // recipes sharing one active product add that product id twice.
                selectedFormulas.AddRange(entityIds.ListObjects.OfType<ListRecipe>()
                    .Where(x => x.ActiveProductProductMasterId.HasValue)
                    .Select((x) => (0, x.ActiveProductProductMasterId!.Value)));
            }
            // Add all selected recipes and active-products (RecipeAndActiveProduct)
            else if (_compositionDisplayRecipesAndActiveProduct)
            {
                // Add all recipes of the selection
                selectedFormulas.AddRange(entityIds.EntityIds.Select((recipeId) => (recipeId, 0)));

                // Add all active-products of the selection
                selectedFormulas.AddRange(entityIds.ListObjects.OfType<ListRecipe>()
                    .Where(x => x.ActiveProductProductMasterId.HasValue)
                    .Select((x) => (0, x.ActiveProductProductMasterId!.Value)));
            }


            // Divide the selected entities into smaller arrays (batches) to avoid SQL issues
            var selectedFormulasBatches = selectedFormulas
                .Select((item, index) => new { item, index })
                .GroupBy(x => x.index / batchSize)
                .Select(group => group.Select(x => x.item).ToList())
                .ToList();

            // Accumulators for all batches; summarized rows are combined by DomainKey below, the
            // other two lists are simply appended.
            var summarizedMaterialConsumptionRows = new List<ReportMaterialForecastConsumptionRow>();
            var regularMaterialConsumptionRows = new List<ReportMaterialForecastConsumptionRow>();
            // Recipe price rows are passed through unchanged to the price sheet.
            var recipePriceRows = new List<ReportMaterialConsumptionRecipePriceRow>();

            // Fire all batch calculations in parallel; the SemaphoreSlim limits the number of simultaneous SQL connections.
            var tasks = new Dictionary<int, Task<FunctionResponse>>(selectedFormulasBatches.Count);
            // Shared by all batch tasks; each task waits on it before calling the backend and
            // releases it afterwards.
            var semaphore = new SemaphoreSlim(wt);

            // Every call is started in this loop without awaiting, so the tasks queue on the
            // semaphore concurrently; if there are no batches, nothing is called and the sheets
            // end up without rows.
            for (var index = 0; index < selectedFormulasBatches.Count; index++)
            {
                // The dictionary is keyed by batch index, so the result loop below reads batches
                // in selection order.
                tasks.Add(index, CalculateMaterialConsumptionReportRows(semaphore, selectedFormulasBatches[index]));
            }

            // Wait for all batches to complete
            await Task.WhenAll(tasks.Values);

            // Process the results of all batches
            for (var batchIndex = 0; batchIndex < selectedFormulasBatches.Count; batchIndex++)
            {
                // After WhenAll, reading Result does not block. The response JSON is deserialized
                // into the three row lists, and the null-forgiving operators assume both the
                // function result and the deserialized object are present.
                var materialConsumption = tasks[batchIndex].Result.Result!.Json.FromJson<ReportMaterialConsumptionRowsResult>()!;

                // Add the batch results to the total lists
                foreach (var newRow in materialConsumption.SummarizedMaterialConsumptionRows)
                {
                    // Looks up a row with the same DomainKey among the rows collected so far,
                    // which lets one material that appears in several batches collapse into one
                    // row.
                    var existingRow = summarizedMaterialConsumptionRows.FirstOrDefault(row => row.DomainKey == newRow.DomainKey);

                    // Example: a key with Consumption 10 in batch 0 and 5 in batch 1 ends as a
                    // single row with 15.
                    if (existingRow != null)
                    {
                        // The row from the earliest batch is kept and modified in place; later
                        // duplicates only add their three consumption values.
                        existingRow.Consumption += newRow.Consumption;
                        existingRow.RecipeConsumption += newRow.RecipeConsumption;
                        existingRow.ProductConsumption += newRow.ProductConsumption;
                    }
                    else
                    {
                        summarizedMaterialConsumptionRows.Add(newRow);
                    }
                }

                // Raw rows are not combined here; they are merged only when they are passed to
                // MergeRowsFromDifferentBatches for the raw-data sheet.
                regularMaterialConsumptionRows.AddRange(materialConsumption.RegularMaterialConsumptionRows);
                recipePriceRows.AddRange(materialConsumption.RecipePriceRows);
            }

            // Calculate total consumption
            var totalConsumption = summarizedMaterialConsumptionRows.Sum(x => x.Consumption);
            // Separate totals for recipe and product consumption feed the per-part percentages
            // used in the combined display mode.
            var recipeTotalConsumption = summarizedMaterialConsumptionRows.Sum(x => x.RecipeConsumption);
            var productTotalConsumption = summarizedMaterialConsumptionRows.Sum(x => x.ProductConsumption);


            // Compute the share of each material in the total consumption, for recipes, products and combined
            summarizedMaterialConsumptionRows.ForEach(x =>
            {
                // Share in percent. For example, 30 out of a total of 120 gives 25. A zero total
                // yields 0 instead of dividing by zero.
                x.ConsumptionPercentage = totalConsumption != 0 ? x.Consumption / totalConsumption * 100 : 0;
                x.RecipeConsumptionPercentage = recipeTotalConsumption != 0 ? x.RecipeConsumption / recipeTotalConsumption * 100 : 0;
                x.ProductConsumptionPercentage = productTotalConsumption != 0 ? x.ProductConsumption / productTotalConsumption * 100 : 0;
            });

            // Percentages are assigned before MergeRowsFromDifferentBatches is applied, so the
            // summary sheet shows whatever that method returns for these already annotated rows.
            var sheet1 = CreateSummarizedSheet(ReportMaterialForecastConsumptionRow.MergeRowsFromDifferentBatches(summarizedMaterialConsumptionRows));
            var sheet2 = CreateRegularSheet(ReportMaterialForecastConsumptionRow.MergeRowsFromDifferentBatches(regularMaterialConsumptionRows));
            var sheet3 = CreateRecipePricesSheet(recipePriceRows);

            // The price sheet is null when prices are hidden, and the null filter then drops it
            // from the list.
            return new[] { sheet1, sheet3, sheet2 }.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Runs the backend calculation for one batch under the shared semaphore and returns the
        /// raw function response; CreateDataSheets deserializes it.
        /// </summary>
        private async Task<FunctionResponse> CalculateMaterialConsumptionReportRows(SemaphoreSlim semaphore,
            List<(int RecipeId, int ProductId)> selectedFormulas)
        {
            //Semaphore is acquired, because bulk exports cause too many database connections at one moment, which causes timeouts.
            await semaphore.WaitAsync();

            // Recipe ids come first, then product ids, both from the same batch with zero
            // placeholders removed. The pair list itself is sent only in the combined mode and is
            // null otherwise.
            var args = new CalculateMaterialConsumptionReportRowsArg(selectedFormulas
                    .Where(x => x.RecipeId != 0).Select(x => x.RecipeId)
                    .Concat(selectedFormulas
                        .Where(x => x.ProductId != 0).Select(x => x.ProductId)).ToList(),
                _sharedRecipeConsumption.IncludedIngredientIds,
                _sharedRecipeConsumption.IncludedRecipeIds,
                _sharedRecipeConsumption.IncludedProductIds,
                _sharedRecipeConsumption.RecipeIdsWithLinkedActiveProductIds,
                _compositionDisplayRecipesAndActiveProduct ? selectedFormulas : null);

            // The backend call receives the whole report configuration together with the batch
            // arguments.
            var result = await _viewModelBase.ExecuteFunction(
                ApiFunction.CalculateMaterialConsumptionReportRows,
                _sharedRecipeConsumption.Configuration,
                args
            );

            // Releasing lets the next waiting batch start its call.
            semaphore.Release();

            return result;
        }

        /// <summary>
        /// Builds the "Raw data" sheet with one row per recipe-material line. DataRowCollection.Add
        /// fills columns by position, so columns, row values and captions must be added in the same
        /// order and under the same conditions.
        /// </summary>
        private NorrorelSpreadsheetSheet CreateRegularSheet(List<ReportMaterialForecastConsumptionRow>
            materialConsumptionRows)
        {
            // Provides the UseArticles switch, which controls four extra columns in this sheet.
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var table = new DataTable();
            table.Columns.Add("RecipeCode", typeof(string));
            table.Columns.Add("RecipeDescription", typeof(string));
            table.Columns.Add("RecipeCustomer", typeof(string));
            table.Columns.Add("RecipeSite", typeof(string));
            table.Columns.Add("RecipeForecastValue", typeof(string));

            table.Columns.Add("MaterialCode", typeof(string));
            table.Columns.Add("MaterialDescription", typeof(string));
            table.Columns.Add("MaterialCustomerDescription", typeof(string));
            table.Columns.Add("MaterialSiteDescription", typeof(string));
            table.Columns.Add("MaterialVersion", typeof(int));

            // The plain modes have one weight/percentage/consumption triple; the combined mode has
            // separate recipe and product triples.
            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                table.Columns.Add("MaterialWeight", typeof(double));
                table.Columns.Add("MaterialPercentage", typeof(double));
                table.Columns.Add("Consumption", typeof(double));
            }
            else
            {
                table.Columns.Add("RecipeMaterialWeight", typeof(double));
                table.Columns.Add("RecipeMaterialPercentage", typeof(double));
                table.Columns.Add("RecipeConsumption", typeof(double));
                table.Columns.Add("ProductMaterialWeight", typeof(double));
                table.Columns.Add("ProductMaterialPercentage", typeof(double));
                table.Columns.Add("ProductConsumption", typeof(double));
            }

            // Article columns exist only when articles are in use, and the matching values and
            // captions are added under the same condition further down.
            if (applicationSettings.UseArticles)
            {
                table.Columns.Add("ArticleCode", typeof(string));
                table.Columns.Add("ArticleDescription", typeof(string));
                table.Columns.Add("MaterialArticleCode", typeof(string));
                table.Columns.Add("MaterialArticleDescription", typeof(string));
            }

            // The price column always exists; when prices are hidden its cells are filled with
            // null.
            table.Columns.Add("MaterialPrice", typeof(double));
            table.Columns.Add("DimensionCode", typeof(string));
            table.Columns.Add("DimensionDescription", typeof(string));
            table.Columns.Add("PriceList", typeof(string));

            table.Columns.Add("RecipeAnimalType", typeof(string));
            table.Columns.Add("InclusionRate", typeof(double));
            table.Columns.Add("ConsumptionPrice", typeof(double));

            // Each row's values are appended in exactly the column order declared above.
            foreach (var row in materialConsumptionRows)
            {
                var rowValues = new List<object>();
                rowValues.Add(row.Recipe.Code);
                rowValues.Add(row.Recipe.Description.GetText(_selectedDataLanguageId));
                // Recipe, its customer and its site are dereferenced without null checks, while
                // the material site is optional.
                rowValues.Add(row.Recipe.Customer.Description.GetText(_selectedDataLanguageId));
                rowValues.Add(row.Recipe.Site.Description.GetText(_selectedDataLanguageId));
                rowValues.Add(row.ForecastValue);

                rowValues.Add(row.Material.Code);
                rowValues.Add(row.Material.Description.GetText(_selectedDataLanguageId));
                rowValues.Add(row.MaterialCustomer.Description.GetText(_selectedDataLanguageId));
                // A missing material site becomes an empty string, not null.
                rowValues.Add(row.MaterialSite?.Description.GetText(_selectedDataLanguageId) ?? "");
                rowValues.Add(row.MaterialVersion);

                // Must use the same mode test as the column block, or values would shift into the
                // wrong columns.
                if (!_compositionDisplayRecipesAndActiveProduct)
                {
                    rowValues.Add(row.MaterialWeight);
                    rowValues.Add(row.MaterialPercentage);
                    rowValues.Add(row.Consumption);
                }
                else
                {
                    rowValues.Add(row.RecipeMaterialWeight);
                    rowValues.Add(row.RecipeMaterialPercentage);
                    rowValues.Add(row.RecipeConsumption);
                    rowValues.Add(row.ProductMaterialWeight);
                    rowValues.Add(row.ProductMaterialPercentage);
                    rowValues.Add(row.ProductConsumption);
                }

                if (applicationSettings.UseArticles)
                {
                    rowValues.Add(row.Recipe.ArticleCode);
                    rowValues.Add(row.Recipe.Article?.Description.GetText(_selectedDataLanguageId));
                    rowValues.Add(row.MaterialArticle?.Code);
                    rowValues.Add(row.MaterialArticle?.Description.GetText(_selectedDataLanguageId));
                }

                // Hides the price by writing null into the existing column, so the column count
                // stays the same.
                if (_showPrices)
                    rowValues.Add(row.MaterialPrice);
                else
                    rowValues.Add(null);

                // With a dimension, its code, description and price list are used; the price list
                // text is "code - description".
                if (row.DimensionId.HasValue)
                {
                    rowValues.Add(row.Dimension!.Code);
                    rowValues.Add(row.Dimension.Description.GetText(_selectedDataLanguageId));
                    // If PricelistId is set but Pricelist is null, the null-conditional parts turn
                    // into empty strings, leaving just " - ".
                    if (row.Dimension.PricelistId.HasValue)
                        rowValues.Add(row.Dimension.Pricelist?.Code + " - " +
                                      row.Dimension.Pricelist?.DescriptionOrNoDescription);
                    else rowValues.Add(null);
                }
                else
                {
                    // Without a dimension, code and description are null and the price list falls
                    // back to the one configured in the report settings.
                    rowValues.Add(null);
                    rowValues.Add(null);
                    if (_sharedRecipeConsumption.Configuration.Settings.PriceList != null)
                        rowValues.Add(_sharedRecipeConsumption.Configuration.Settings.PriceList.Code + " - " +
                                      _sharedRecipeConsumption.Configuration.Settings.PriceList
                                          .DescriptionOrNoDescription);
                    else rowValues.Add(null);
                }

                // Stored in the RecipeAnimalType column whatever its caption says.
                rowValues.Add(row.Recipe.AnimalType?.Description.GetText(_selectedDataLanguageId));
                rowValues.Add(row.InclusionRate);
                rowValues.Add(row.ConsumptionPrice);

                // The values array must have exactly one entry per column added above.
                table.Rows.Add(rowValues.ToArray());
            }

            // Captions follow the same order and conditions as the columns, so each caption labels
            // the column at the same position.
            var captions = new List<string>();
            captions.Add("Recipe code");
            captions.Add("Recipe description");
            captions.Add("Recipe customer");
            captions.Add("Recipe site");
            captions.Add("Recipe forecast value");

            captions.Add("Material code");
            captions.Add("Material description");
            captions.Add("Material customer description");
            captions.Add("Material site description");
            captions.Add("Material version");

            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                captions.Add("Material weight");
                captions.Add("Material percentage");
                captions.Add("Consumption");
            }
            else
            {
                captions.Add("Recipe material weight");
                captions.Add("Recipe material percentage");
                captions.Add("Recipe consumption");
                captions.Add("Product material weight");
                captions.Add("Product material percentage");
                captions.Add("Product consumption");
            }

            if (applicationSettings.UseArticles)
            {
                captions.Add("Article code");
                captions.Add("Article description");
                captions.Add("Material article code");
                captions.Add("Material article description");
            }

            captions.Add("Material price");
            captions.Add("Dimension code");
            captions.Add("Dimension description");
            captions.Add("Price list");

            // Only the caption switches with the food feature; the data column is the same.
            captions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            captions.Add("Inclusion rate");
            captions.Add("Consumption*price");

            // The sheet pairs the filled table with its captions under a fixed title.
            return new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = "Raw data",
            };
        }

        /// <summary>
        /// Builds the "Consumption" sheet: one row per merged material with the totals and
        /// percentage shares computed in CreateDataSheets. The return type is nullable, but this
        /// method always returns a sheet.
        /// </summary>
        private NorrorelSpreadsheetSheet? CreateSummarizedSheet(
            List<ReportMaterialForecastConsumptionRow> materialConsumptionRows)
        {
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var table = new DataTable();
            table.Columns.Add("MaterialCode", typeof(string));
            table.Columns.Add("MaterialDescription", typeof(string));
            table.Columns.Add("MaterialCustomerDescription", typeof(string));
            table.Columns.Add("MaterialSiteDescription", typeof(string));
            table.Columns.Add("MaterialVersion", typeof(int));
            // Each summary row also reports the site of the recipe held on that row.
            table.Columns.Add("RecipeSite", typeof(string));

            // The percentage columns read the ConsumptionPercentage fields that CreateDataSheets
            // set before merging.
            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                table.Columns.Add("Consumption", typeof(double));
                table.Columns.Add("PercentualDivisionOfTheConsumption", typeof(double));
            }
            else
            {
                table.Columns.Add("RecipeConsumption", typeof(double));
                table.Columns.Add("RecipePercentualDivisionOfTheConsumption", typeof(double));
                table.Columns.Add("ProductConsumption", typeof(double));
                table.Columns.Add("ProductPercentualDivisionOfTheConsumption", typeof(double));
            }

            // Only the material's article appears here, not the recipe's.
            if (applicationSettings.UseArticles)
            {
                table.Columns.Add("MaterialArticleCode", typeof(string));
                table.Columns.Add("MaterialArticleDescription", typeof(string));
            }

            table.Columns.Add("MaterialPrice", typeof(double));
            table.Columns.Add("DimensionCode", typeof(string));
            table.Columns.Add("DimensionDescription", typeof(string));
            table.Columns.Add("PriceList", typeof(string));
            table.Columns.Add("ConsumptionPrice", typeof(double));

            // Row values follow the column order, including the conditional blocks.
            foreach (var row in materialConsumptionRows)
            {
                var rowValues = new List<object?>
                {
                    row.Material.Code,
                    row.Material.Description.GetText(_selectedDataLanguageId),
                    row.MaterialCustomer.Description.GetText(_selectedDataLanguageId),
                    row.MaterialSite?.Description.GetText(_selectedDataLanguageId) ?? "",
                    row.MaterialVersion,
                    row.Recipe.Site.Description.GetText(_selectedDataLanguageId),
                };

                // Same mode test as for the columns, so values and headers stay aligned.
                if (!_compositionDisplayRecipesAndActiveProduct)
                {
                    rowValues.Add(row.Consumption);
                    rowValues.Add(row.ConsumptionPercentage);
                }
                else
                {
                    rowValues.Add(row.RecipeConsumption);
                    rowValues.Add(row.RecipeConsumptionPercentage);
                    rowValues.Add(row.ProductConsumption);
                    rowValues.Add(row.ProductConsumptionPercentage);
                }

                if (applicationSettings.UseArticles)
                {
                    rowValues.Add(row.MaterialArticle?.Code);
                    rowValues.Add(row.MaterialArticle?.Description.GetText(_selectedDataLanguageId));
                }

                // The price column stays in place; hidden prices become null.
                if (_showPrices)
                    rowValues.Add(row.MaterialPrice);
                else
                    rowValues.Add(null);

                if (row.DimensionId.HasValue)
                {
                    // Unlike the raw-data sheet, Dimension is used here without a null-forgiving
                    // marker; a set DimensionId is taken to mean Dimension is loaded.
                    rowValues.Add(row.Dimension.Code);
                    rowValues.Add(row.Dimension.Description.GetText(_selectedDataLanguageId));
                    if (row.Dimension.PricelistId.HasValue)
                        rowValues.Add(row.Dimension.Pricelist?.Code + " - " +
                                      row.Dimension.Pricelist?.DescriptionOrNoDescription);
                    else rowValues.Add(null);
                }
                else
                {
                    // No dimension: empty dimension cells and the report's configured price list,
                    // if any.
                    rowValues.Add(null);
                    rowValues.Add(null);
                    if (_sharedRecipeConsumption.Configuration.Settings.PriceList != null)
                        rowValues.Add(_sharedRecipeConsumption.Configuration.Settings.PriceList.Code + " - " +
                                      _sharedRecipeConsumption.Configuration.Settings.PriceList
                                          .DescriptionOrNoDescription);
                    else rowValues.Add(null);
                }

                // Last column, matching the final caption "Consumption*price".
                rowValues.Add(row.ConsumptionPrice);

                table.Rows.Add(rowValues.ToArray());
            }

            // Caption order mirrors the column declarations above.
            var captions = new List<string>();
            captions.Add("Material code");
            captions.Add("Material description");
            captions.Add("Material customer description");
            captions.Add("Material site description");
            captions.Add("Material version");
            captions.Add("Recipe site");

            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                captions.Add("Consumption");
                captions.Add("Percentual division of the consumption");
            }
            else
            {
                captions.Add("Recipe consumption");
                captions.Add("Percentual division of the recipe consumption");
                captions.Add("Product consumption");
                captions.Add("Percentual division of the product consumption");
            }

            if (applicationSettings.UseArticles)
            {
                captions.Add("Material article code");
                captions.Add("Material article description");
            }

            captions.Add("Material price");
            captions.Add("Dimension code");
            captions.Add("Dimension description");
            captions.Add("Price list");
            captions.Add("Consumption*price");

            return new NorrorelSpreadsheetSheet()
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = "Consumption",
            };
        }


        /// <summary>
        /// Builds the "Recipe prices" sheet from the price rows; returns null when prices are
        /// hidden, and CreateDataSheets then leaves the sheet out.
        /// </summary>
        private NorrorelSpreadsheetSheet? CreateRecipePricesSheet(
            List<ReportMaterialConsumptionRecipePriceRow> recipePriceRows)
        {
            if (!_showPrices)
            {
                return null;
            }

            // Here both UseRecipeVersions and UseArticles add optional columns.
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var table = new DataTable();
            table.Columns.Add("RecipeCode", typeof(string));
            table.Columns.Add("RecipeDescription", typeof(string));
            table.Columns.Add("RecipeSite", typeof(string));
            table.Columns.Add("RecipeCustomer", typeof(string));
            table.Columns.Add("RecipeAnimalType", typeof(string));
            // The version column, its values and its caption are all guarded by the same setting.
            if (applicationSettings.UseRecipeVersions) table.Columns.Add("RecipeVersion", typeof(int));
            if (applicationSettings.UseArticles)
            {
                table.Columns.Add("ArticleCode", typeof(string));
                table.Columns.Add("ArticleDescription", typeof(string));
            }

            table.Columns.Add("DimensionCode", typeof(string));
            table.Columns.Add("DimensionDescription", typeof(string));

            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                table.Columns.Add("Price", typeof(double));
            }
            else
            {
                table.Columns.Add("RecipePrice", typeof(double));
                table.Columns.Add("ProductPrice", typeof(double));
            }

            foreach (var row in recipePriceRows)
            {
                // Unlike the other sheets, site, customer and animal type are null-checked here,
                // and a missing one gives an empty cell.
                var rowValues = new List<object?>
                {
                    row.Recipe.Code,
                    row.Recipe.Description.GetText(_selectedDataLanguageId),
                    row.Recipe.Site?.Description.GetText(_selectedDataLanguageId),
                    row.Recipe.Customer?.Description.GetText(_selectedDataLanguageId),
                    row.Recipe.AnimalType?.Description.GetText(_selectedDataLanguageId)
                };
                if (applicationSettings.UseRecipeVersions)
                {
                    rowValues.Add(row.Recipe.Version);
                }

                if (applicationSettings.UseArticles)
                {
                    rowValues.Add(row.Article?.Code);
                    rowValues.Add(row.Article?.Description.GetText(_selectedDataLanguageId));
                }

                // Dimension is optional on price rows, so both cells may be null.
                rowValues.Add(row.Dimension?.Code);
                rowValues.Add(row.Dimension?.Description.GetText(_selectedDataLanguageId));

                // The plain modes have a single price; the combined mode splits it into recipe and
                // product prices.
                if (!_compositionDisplayRecipesAndActiveProduct)
                {
                    rowValues.Add(row.Price);
                }
                else
                {
                    rowValues.Add(row.RecipePrice);
                    rowValues.Add(row.ProductPrice);
                }

                // Positional add; the entries must match the columns declared above.
                table.Rows.Add(rowValues.ToArray());
            }

            var captions = new List<string>();
            captions.Add("Recipe code");
            captions.Add("Recipe description");
            captions.Add("Recipe site");
            captions.Add("Recipe customer");
            // Same food-feature caption switch as in the raw-data sheet.
            captions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
            if (applicationSettings.UseRecipeVersions)
            {
                captions.Add("Recipe version");
            }

            if (applicationSettings.UseArticles)
            {
                captions.Add("Article code");
                captions.Add("Article description");
            }

            captions.Add("Dimension code");
            captions.Add("Dimension description");

            if (!_compositionDisplayRecipesAndActiveProduct)
            {
                captions.Add("Price");
            }
            else
            {
                captions.Add("Recipe price");
                captions.Add("Product price");
            }

            // Title of the sheet, which CreateDataSheets places second in its result.
            return new NorrorelSpreadsheetSheet
            {
                SourceTable = table,
                ColumnCaptions = captions,
                Title = "Recipe prices",
            };
        }
    }
}
