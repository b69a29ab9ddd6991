/*
 * Base for migrators that read rows from a SQL Server source into mapping objects and send them,
 * in chunks, to the DataMigration API function. Subclasses implement DoDataMigration; the
 * protected ExportFromSQL family loads mapping items, and ImportInBestmix splits TImport items
 * into chunks, runs groups of chunks concurrently, then replays any chunks the server flagged for
 * redo. Each chunk goes either through Migrate, which retries on SqlException, or through
 * MigrateQueued for BX3 migrations off the default backend. Progress text goes to
 * ImportSettings.LogProgress.
 */
using System.Data;
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DataMigration;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.Dtos.DataMigration;
using Bestmix.Domain.TranslateTokens;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace Bestmix.DataMigration
{
    public abstract partial class DataMigratorBase<TDomain, TImport> : IDataMigrator<TDomain>
        where TDomain : IDomainObject, new()
        where TImport : IDataMigrationItem
    {
        /// <summary>
        /// Serialises whole blocks of server log lines so that blocks from chunks running in
        /// parallel do not interleave with each other.
        /// </summary>
        private readonly object _logLock = new();

        /// <summary>
        /// Chunks the server asked to redo; ImportInBestmix resets it on each call, and parallel
        /// Migrate tasks add to it under a lock.
        /// </summary>
        private List<List<TImport>> _chunks2Redo;
        protected IDataMigrationSettings ImportSettings { get; }

        /// <summary>
        /// Entry point each concrete migrator supplies for one run with the given options.
        /// </summary>
        public abstract Task DoDataMigration(IDataMigrationOptions<TDomain> options);

        protected DataMigratorBase(IDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;
        }

        protected async Task<List<TDataMigrationItem>> ExportFromSQL<TDataMigrationItem>(string commandText,
            Action<SqlCommand>? configureParams = null, int? size = null, bool applyUseArticlesCheck = true) where TDataMigrationItem : IDataMigrationMappingMaster, new()
        {
            var mappingList = size.HasValue
                ? new List<TDataMigrationItem>(size.Value)
                : new List<TDataMigrationItem>();
            // A Command Timeout of 0 lets long export queries run without a time limit.
            var connectionStringBuilder = new SqlConnectionStringBuilder(ImportSettings.ConnectionString)
            {
                CommandTimeout = 0
            };
            var sql = new SqlConnection(connectionStringBuilder.ConnectionString);
            // Failures from OpenAsync are not tracked, but the outer finally still disposes the
            // connection.
            try
            {
                await sql.OpenAsync();
                try
                {
                    // Without articles, every "Article.Code" in the query text becomes NULL, so
                    // the column still exists but stays empty.
                    if (applyUseArticlesCheck && !ImportSettings.UseArticles)
                    {
                        commandText = commandText.Replace("Article.Code", "NULL");
                    }

                    var command = new SqlCommand(commandText, sql);
                    try
                    {
                        // Caller parameters are added first; the date and cloud parameters below
                        // are always added afterwards, so queries may reference them whether or
                        // not they use them.
                        configureParams?.Invoke(command);

                        // Missing bounds widen to 1901-01-01 and 9999-12-31, sent as yyyy-MM-dd
                        // strings, so an unset range includes all rows.
                        var modifiedSince = ImportSettings.ModifiedSince ?? new DateTime(1901, 1, 1);
                        var modifiedTill = ImportSettings.ModifiedTill ?? new DateTime(9999, 12, 31);
                        command.Parameters.AddWithValue("@ModifiedSince", modifiedSince.ToString("yyyy-MM-dd"));
                        command.Parameters.AddWithValue("@ModifiedTill", modifiedTill.ToString("yyyy-MM-dd"));

                        // Only an explicit false sends 0; true or an unset value sends 1.
                        command.Parameters.AddWithValue("@OnlyCloudItems",
                            ImportSettings.OnlyItemsAvailableForTheCloud != false ? 1 : 0);

                        // SequentialAccess means each item's ReadData must read columns in their
                        // select order.
                        var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess);
                        try
                        {
                            while (await reader.ReadAsync())
                            {
                                var mapping = new TDataMigrationItem();
                                mapping.ReadData(reader);
                                mappingList.Add(mapping);
                            }
                        }
                        finally
                        {
                            await reader.DisposeAsync();
                        }
                    }
                    finally
                    {
                        await command.DisposeAsync();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is tracked and rethrown, so callers still see the failure.
                    NorrorelTracker.TrackException(ex);
                    throw;
                }

                return mappingList;
            }
            finally
            {
                await sql.DisposeAsync();
            }
        }

        protected Task<List<TDataMigrationItem>> ExportBatch<TDataMigrationItem>(string commandText, int offset, int batchSize) where TDataMigrationItem : IDataMigrationMappingMaster, new()
        {
            return ExportFromSQL<TDataMigrationItem>(commandText, command =>
            {
                command.Parameters.AddWithValue("@Offset", offset);
                command.Parameters.AddWithValue("@BatchSize", batchSize);
            }, batchSize);
        }

        /// <summary>
        /// Loads items linked to the given ids and groups them by keySelector, for example by
        /// parent id, so callers can look up each parent's rows.
        /// </summary>
        protected async Task<ILookup<TKey, TDataMigrationItem>> ExportDependencies<TDataMigrationItem, TKey>(string commandText, long[]? ids, Func<TDataMigrationItem,
            TKey> keySelector, Action<SqlCommand>? configureParams = null) where TDataMigrationItem : IDataMigrationMappingMaster, new()
        {
            // Null or empty ids return an empty lookup without touching the database.
            if (ids == null || ids.Length == 0)
            {
                return Enumerable.Empty<TDataMigrationItem>().ToLookup(keySelector);
            }

            // The ids travel as one comma-separated string, e.g. [3, 7, 12] becomes "3,7,12" in
            // @Ids.
            var idsParameter = ids.Length != 0 ? string.Join(",", ids.Select(id => id.ToString())) : string.Empty;
            var loadedDependencies = await ExportFromSQL<TDataMigrationItem>(commandText, command =>
            {
                command.Parameters.AddWithValue("@Ids", idsParameter);
                configureParams?.Invoke(command);
            });
            var dependencies = loadedDependencies.ToLookup(keySelector);
            return dependencies;
        }


        /// <summary>
        /// pageOffset and totalPages let callers that import page by page keep page numbers running
        /// across calls; without them numbering starts at 1 and the total is the chunk count.
        /// </summary>
        protected async Task ImportInBestmix(List<TImport> dataMigrationItems, IDataMigrationOptions<TDomain> options, NorrorelTranslateToken? importTypeToken = null,
            NorrorelTranslateToken? importTypeTokenPlural = null, int pageOffset = 0, int? totalPages = null)
        {
            _chunks2Redo = new List<List<TImport>>();
            // With batching off, all items form one chunk.
            var chunks = options.RunInBatches ? dataMigrationItems.ChunkList(ImportSettings.BatchSize).ToList() : new List<List<TImport>> { dataMigrationItems.ToList() };
            Log(BestmixToken.UiLabel_DataMigration_ImportHasBeenSplitUp.WithParams(importTypeToken ?? NorrorelDomainType.GetByType<TDomain>().TranslateToken,
                chunks.Count));

            var parallelChunks = options.RunInParallel ? ImportSettings.ParallelBatches : 1;
            // Chunks are numbered from pageOffset + 1 and taken in groups of parallelChunks; e.g.
            // 10 chunks, pageOffset 20 and 3 parallel batches give groups 21–23, 24–26, 27–29 and
            // 30, each awaited before the next starts.
            foreach (var chunks2Process in chunks.Select((chunk, index) => (chunk, index: index + 1 + pageOffset)).ChunkList(parallelChunks))
            {
                Log(BestmixToken.UiLabel_DataMigration_ProcessingPages.WithParams(chunks2Process.Min(x => x.index), chunks2Process.Max(x => x.index),
                    totalPages ?? chunks.Count + pageOffset));
                await Task.WhenAll(
                    chunks2Process.Select(x => ImportChunkInBestmix(options, x.chunk, x.index, importTypeTokenPlural, true, ImportSettings)));
            }

            // Redo chunks run once more with addRedoChunks false, so they cannot be queued again,
            // and are numbered from 1 against the redo count.
            if (_chunks2Redo.Any())
            {
                Log(BestmixToken.UiLabel_DataMigration_Redo.WithParams(importTypeToken ?? NorrorelDomainType.GetByType<TDomain>().TranslateToken, _chunks2Redo.Count));
                foreach (var chunks2Process in _chunks2Redo.Select((chunk, index) => (chunk, index: index + 1)).ChunkList(parallelChunks))
                {
                    Log(BestmixToken.UiLabel_DataMigration_ProcessingPages.WithParams(chunks2Process.Min(x => x.index), chunks2Process.Max(x => x.index),
                        _chunks2Redo.Count));
                    await Task.WhenAll(chunks2Process.Select(x => ImportChunkInBestmix(options, x.chunk, x.index, importTypeTokenPlural, false, ImportSettings)));
                }
            }
        }

        private async Task ImportChunkInBestmix(IDataMigrationOptions<TDomain> options, List<TImport> chunk, int chunkIndex, NorrorelTranslateToken? importTypeTokenPlural,
            bool addRedoChunks, IDataMigrationSettings dataMigrationSettings)
        {
            // BX3 migrations not using the default backend go through MigrateQueued; all others
            // call the migration function directly.
            if (dataMigrationSettings.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name && !dataMigrationSettings.DefaultBackend)
            {
                await MigrateQueued(options, chunk, chunkIndex, importTypeTokenPlural);
            }
            else
            {
                await Migrate(options, chunk, chunkIndex, importTypeTokenPlural, addRedoChunks);
            }
        }

        private async Task Migrate(IDataMigrationOptions<TDomain> options, List<TImport> chunk, int chunkIndex, NorrorelTranslateToken? importTypeTokenPlural,
            bool addRedoChunks)
        {
            // Work happens on the result of Clone, so the redo list receives the chunk as it was
            // passed in.
            var chunkToProcess = chunk.Clone();
            var attempt = 1;
            // Up to five attempts; only SqlException triggers another try, any other exception
            // propagates to Task.WhenAll in ImportInBestmix.
            while (attempt <= 5)
            {
                try
                {
                    var timer = new Stopwatch();
                    timer.Start();
                    // The hook runs again on every attempt, on the same copied list.
                    await AddMissingDataToChunk(chunkToProcess, options);
                    var functionArgument = GetMigrationFunctionArgument(options, chunkToProcess);
                    // The server's reply is JSON read as DataMigrationResult, whose Redo flag and
                    // Logging lines drive the steps below.
                    var result = (await ImportSettings.Bx3MigrationApiClient.ExecuteFunction(ApiFunction.DataMigration, new TDomain(), functionArgument)).Result.Json
                        .FromJson<DataMigrationResult>();
                    if (addRedoChunks && result.Redo)
                    {
                        // Several chunks of a group run concurrently, so additions to the shared
                        // redo list are locked.
                        lock (_chunks2Redo)
                        {
                            _chunks2Redo.Add(chunk);
                        }
                    }

                    timer.Stop();
                    // Elapsed time in seconds with two decimals, e.g. 1500 ms gives "1.50 s".
                    var timeSpan = $"{timer.ElapsedMilliseconds / 1000.0:F} s";
                    Log(BestmixToken.UiLabel_DataMigration_ProcessedSinglePage.WithParams(chunkIndex, chunk.Count,
                        importTypeTokenPlural ?? NorrorelDomainType.GetByType(typeof(TDomain)).TranslateTokenPlural.TokenTranslatedValue, timeSpan));
                    Log(result.Logging, "> ");
                    break;
                }
                catch (SqlException e)
                {
                    Log($"Attempt {attempt}/{5} failed. Exception : {e.Message}");
                    attempt++;
                }
            }
        }


        private FunctionArgument GetMigrationFunctionArgument(IDataMigrationOptions<TDomain> options, List<TImport> chunkToProcess)
        {
            // Bundles the chunk with folder ids, prefixes, ids, switches and values from the
            // options and language, unit system and flag settings from ImportSettings into one
            // JSON payload.
            return new FunctionArgument().WithJsonObject(new DataMigrationInformation<TImport>(chunkToProcess)
            {
                FolderId = options.ImportFolder?.Id,
                FolderId2 = options.ImportFolder2?.Id,
                FolderId3 = options.ImportFolder3?.Id,
                FolderId4 = options.ImportFolder4?.Id,
                Prefixes = options.Prefixes,
                EnglishDataLanguageId = ImportSettings.EnglishDataLanguageId,
                SiteId = options.SiteId,
                Ids = options.Ids,
                Switches = options.Switches,
                AnimalTypeId = options.AnimalTypeId,
                IngredientPricelistId = options.IngredientPricelistId,
                MigrationTypeName = ImportSettings.MigrationType.Name,
                LogMessages = ImportSettings.LogMessages,
                OnlyNew = ImportSettings.OnlyNew,
                UnitSystemId = ImportSettings.UnitSystemId,
                Values = options.Values
            }).WithString(typeof(DataMigrationInformation<TImport>).ToJson());
        }

        protected void Log(string logMessage)
        {
            ImportSettings.LogProgress(logMessage);
        }

        protected void Log(NorrorelTranslateToken token)
        {
            Log(token.TokenTranslatedValue);
        }

        /// <summary>
        /// Each server log entry is translated and prefixed, e.g. "&gt; " in Migrate, inside
        /// _logLock so one chunk's lines stay together.
        /// </summary>
        private void Log(List<TokenWithParameters> tokensWithParameters, string prefix)
        {
            lock (_logLock)
            {
                foreach (var tokenWithParameters in tokensWithParameters)
                {
                    Log(prefix + tokenWithParameters.ToTranslateToken());
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to fill in extra data before each send; the default does nothing.
        /// </summary>
        protected virtual Task AddMissingDataToChunk(List<TImport> chunk, IDataMigrationOptions<TDomain> options)
        {
            return Task.FromResult(true);
        }

        protected async Task<string> SelectedCodes<TList>(List<int> selectedFolderIds) where TList : class, IListObject, IHasCode
        {
            // Casts to nullable ids and delegates to the overload below.
            return await SelectedCodes<TList>(selectedFolderIds.Cast<int?>().ToList());
        }

        /// <summary>
        /// Returns the codes of the selected folders of type TList as one comma-separated string,
        /// e.g. ids [4, 9] with codes A and B give "A,B"; null or empty selection gives an empty
        /// string.
        /// </summary>
        protected async Task<string> SelectedCodes<TList>(List<int?> selectedFolderIds) where TList : class, IListObject, IHasCode
        {
            if (selectedFolderIds == null || selectedFolderIds.Count == 0)
            {
                return string.Empty;
            }

            // All list objects are fetched and filtered locally, so the code order follows the API
            // result, not the selection order.
            var folders = (await ImportSettings.Bx3MigrationApiClient.GetListObjects<TList>()).Where(x => selectedFolderIds.Contains(x.Id)).Select(x => x.Code).ToList();
            var joinedFolderCodes = string.Join(",", folders);
            return joinedFolderCodes;
        }
    }
}
