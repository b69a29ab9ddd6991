/*
 * Migrates one chunk of import records through a queued backend. It fills in missing data on a
 * copy of the chunk, builds the migration function argument, enqueues a DataMigration call for the
 * domain type, waits for the job and reads its DataMigrationResult. It then logs the chunk's
 * index, size, type name and elapsed time, followed by the result's own log lines prefixed with ">
 * ".
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.DataMigration;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.DataMigration
{
    public abstract partial class DataMigratorBase<TDomain, TImport>
    {
        /// <summary>
        /// Sends one batch to the queued backend and waits for its job; unlike Migrate it is sent
        /// once and its redo request is not followed.
        /// </summary>
        private async Task MigrateQueued(IDataMigrationOptions<TDomain> options, List<TImport> chunk, int chunkIndex, NorrorelTranslateToken? importTypeTokenPlural)
        {
            // AddMissingDataToChunk and the function argument work on this clone, while the log
            // line below still reports chunk.Count of the chunk passed in.
            var chunkToProcess = chunk.Clone();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            await AddMissingDataToChunk(chunkToProcess, options);
            var functionArgument = GetMigrationFunctionArgument(options, chunkToProcess);
            var job = await ImportSettings.Bx3MigrationQueuedBackendClient.EnqueueFunction(NorrorelDomainType.GetByType<TDomain>(), ApiFunction.DataMigration, functionArgument);
            await job.Task;
            var result = await job.GetResult<DataMigrationResult>();

            timer.Stop();
            // Converts milliseconds to seconds with the "F" format's default decimals; for
            // example, 1234 ms gives "1.23 s" where that default is two.
            var timeSpan = $"{timer.ElapsedMilliseconds / 1000.0:F} s";
            Log(BestmixToken.UiLabel_DataMigration_ProcessedSinglePage.WithParams(chunkIndex, chunk.Count,
                importTypeTokenPlural ?? NorrorelDomainType.GetByType(typeof(TDomain)).TranslateTokenPlural.TokenTranslatedValue, timeSpan));
            Log(result.Logging, "> ");
        }
    }
}
