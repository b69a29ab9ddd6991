/*
 * Copies products from a BX3 SQL database into Bestmix in batches, reading them page by page with
 * a row offset. DoDataMigration first picks the batch sizes, then counts the matching products
 * once. It then loops: it exports a batch, logs the range it covers, and passes the batch to the
 * base import along with running page counts. AddMissingDataToChunk fills each product in a chunk
 * with nine kinds of dependent rows, loaded at the same time by product id.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3ProductDataMigrator : DataMigratorBase<Product, BX3Product>
    {
        /// <summary>
        /// Cap on how many products one export query returns, whatever the settings and parallelism
        /// would give.
        /// </summary>
        private const int MaxBX3ProductBatchSize = 1000;
        /// <summary>
        /// Cap on the page size used only to count pages for progress.
        /// </summary>
        private const int MaxPageBatchSize = 250;

        public BX3ProductDataMigrator(IDataMigrationSettings importSettings)
            : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<Product> options)
        {
            var pagesProcessed = 0;
            var offset = 0;
            var (batchSize, pageBatchSize) = GetBatchSizes(options);
            var totals = await GetTotals(pageBatchSize);

            // The total is counted once before the loop. If the source returns fewer rows than
            // counted, the empty-batch check below ends the loop.
            while (offset < totals.TotalProducts)
            {
                var bx3ProductsBatch = await ExportBatch<BX3Product>(BX3SQL.BX3Product, offset, batchSize);
                if (bx3ProductsBatch.Count == 0)
                {
                    break;
                }

                Log(BestmixToken.UiLabel_DataMigration_LoadedBatch.WithParams(
                                                                    "products",
                                                                    offset + 1,
                                                                    offset + bx3ProductsBatch.Count,
                                                                    totals.TotalProducts));

                // The offset moves by the rows actually returned, not by batchSize, so a short
                // batch still places the next query correctly. The import below receives the page
                // count from before this batch.
                offset += bx3ProductsBatch.Count;
                await ImportInBestmix(bx3ProductsBatch, options, null, null, pagesProcessed, totals.TotalPages);
                
                // Example: a batch of 1000 with pageBatchSize 250 adds 4 pages, while a batch of
                // 1001 adds 5.
                var batchPageCount = (int)Math.Ceiling((double)bx3ProductsBatch.Count / pageBatchSize);
                pagesProcessed += batchPageCount;
            }
        }

        protected override async Task AddMissingDataToChunk(List<BX3Product> chunk, IDataMigrationOptions<Product> options)
        {
            if (chunk == null || chunk.Count == 0)
            {
                return;
            }

            // Each dependent query is keyed by a selector: descriptions by IdOfParent, the rest by
            // Id. Products with no matching rows get empty lists through GetValueOrEmpty.
            var ids = chunk.Select(p => p.Id).ToArray();
            var descriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3ProductDescription, ids, x => x.IdOfParent);
            var materialConstraintsSql = BX3SQL.BX3ProductComposition;
            // Switch 1 is read only after checking that the list holds at least two switches.
            if (options.Switches != null && options.Switches.Count > 1 && options.Switches[1])
            {
                // Removing this marker clause lifts the always-false filter, so compound
                // constraints are included only when switch 1 is on.
                materialConstraintsSql = materialConstraintsSql.Replace("AND 1 = 0 /*Take over compound constraints*/", "");
            }
            var materialConstraintsTask = ExportDependencies<BX3CompoundMaterialConstraint, long>(materialConstraintsSql, ids, x => x.Id);
            var nutrientConstraintsTask = ExportDependencies<BX3CompoundNutrientConstraint, long>(BX3SQL.BX3ProductAnalysis, ids, x => x.Id);
            var parametersTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3ProductParameterValues, ids, x => x.Id);
            var extraInformationSql = BX3SQL.BX3ProductExtraInformation;
            if (options.Switches != null && options.Switches.Count > 0 && options.Switches[0])
            {
                // Switch 0 lifts the same kind of always-false filter for extra information.
                extraInformationSql = extraInformationSql.Replace("AND 1 = 0 /*Extra information*/", "");
            }
            var libraryItemsTask = ExportDependencies<BX3ExtraInformationValues, long>(extraInformationSql, ids, x => x.Id);
            var libraryFieldListItemsTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3ProductParameterFieldListTypeValues, ids, x => x.Id);
            var librariesTask = ExportDependencies<BX3LibraryValues, long>(BX3SQL.BX3ProductFreeText, ids, x => x.Id);
            var consolidatedCompositionTask = ExportDependencies<BX3CompoundComposition, long>(BX3SQL.BX3ProductCompositionConsolidated, ids, x => x.Id);
            // Attachments are the only query that needs an extra parameter, and it names the
            // owning table.
            var attachmentsTask = ExportDependencies<BX3Attachment, long>(BX3SQL.BX3Attachments, ids, x => x.Id, cmd => cmd.Parameters.AddWithValue("@TableName", "Product"));

            var tasks = new Task[]{ descriptionsTask, materialConstraintsTask, nutrientConstraintsTask, parametersTask,
                            libraryItemsTask, libraryFieldListItemsTask, librariesTask, consolidatedCompositionTask, attachmentsTask };

            // All nine queries run at the same time. Once WhenAll completes, the awaits in the
            // loop below return results that are already finished, and a failure in any query is
            // raised here.
            await Task.WhenAll(tasks);

            foreach (var product in chunk)
            {
                product.Descriptions = (await descriptionsTask).GetValueOrEmpty(product.Id).ToList();
                product.MaterialConstraints = (await materialConstraintsTask).GetValueOrEmpty(product.Id).ToList();
                product.NutrientConstraints = (await nutrientConstraintsTask).GetValueOrEmpty(product.Id).ToList();
                product.ParameterValues = (await parametersTask).GetValueOrEmpty(product.Id).ToList();
                product.LibraryValues = (await libraryItemsTask).GetValueOrEmpty(product.Id).ToList();
                product.LibraryFieldListValues = (await libraryFieldListItemsTask).GetValueOrEmpty(product.Id).ToList();
                product.GhsLibraryValues = (await librariesTask).GetValueOrEmpty(product.Id).ToList();
                product.ConsolidatedComposition = (await consolidatedCompositionTask).GetValueOrEmpty(product.Id).ToList();
                product.Attachments = (await attachmentsTask).GetValueOrEmpty(product.Id).ToList();
            }
        }

        private (int batchSize, int pageBatchSize) GetBatchSizes(IDataMigrationOptions<Product> options)
        {
            // Example: BatchSize 300 with ParallelBatches 4 in parallel gives 1200, which exceeds
            // 1000, so the result is (1000, 250). BatchSize 100 without parallelism gives (100,
            // 100).
            var parallel = options.RunInParallel ? ImportSettings.ParallelBatches : 1;
            var batchSize = ImportSettings.BatchSize * parallel;
            if (batchSize > MaxBX3ProductBatchSize)
            {
                return (MaxBX3ProductBatchSize, MaxPageBatchSize);
            }

            var pageBatchSize = Math.Min(MaxPageBatchSize, ImportSettings.BatchSize);
            return (batchSize, pageBatchSize);
        }

        private async Task<(int TotalProducts, int TotalPages)> GetTotals(int pageBatchSize)
        {
            await using var connection = new SqlConnection(ImportSettings.ConnectionString);
            await connection.OpenAsync();

            await using var command = new SqlCommand(BX3SQL.BX3ProductCount, connection);

            // Missing bounds become very wide default dates, so the count query always gets both
            // parameters, sent as yyyy-MM-dd strings.
            var modifiedSince = ImportSettings.ModifiedSince ?? new DateTime(1901, 1, 1);
            var modifiedTill = ImportSettings.ModifiedTill ?? new DateTime(9999, 12, 31);
            
            command.Parameters.AddWithValue("@ModifiedSince", modifiedSince.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("@ModifiedTill", modifiedTill.ToString("yyyy-MM-dd"));
            // A null setting counts as true; only an explicit false sends 0.
            command.Parameters.AddWithValue("@OnlyCloudItems", ImportSettings.OnlyItemsAvailableForTheCloud != false ? 1 : 0);
            
            var totalProductsObj = await command.ExecuteScalarAsync();
            // Any result that is not an int gives 0, so the migration loop does not run at all.
            var totalProducts = totalProductsObj is int count ? count : 0;
            var totalPages = (int)Math.Ceiling(totalProducts / (double)pageBatchSize);

            return (totalProducts, totalPages);
        }
    }
}
