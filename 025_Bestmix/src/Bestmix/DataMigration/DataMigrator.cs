/*
 * Declares the contracts for a data migration run. Callers fill an options object with per-run
 * inputs such as import folders, filter lists and batching flags, and pass it to a migrator's
 * asynchronous DoDataMigration. Run-wide values come from a separate read-only settings contract:
 * API clients, connection string, batch sizes, a date window and a progress-logging method. The
 * type parameter T only pairs a migrator with options of the same T; no options member uses it.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration
{
    public interface IDataMigrationOptions<T>
    {
        Folder ImportFolder { get; set; }
        Folder ImportFolder2 { get; set; }
        Folder ImportFolder3 { get; set; }
        Folder ImportFolder4 { get; set; }
        List<string> Prefixes { get; set; }
        List<int?> Ids { get; set; }
        int? SiteId { get; set; }
        int? AnimalTypeId { get; set; }
        int? IngredientPricelistId { get; set; }
        bool RunInBatches { get; set; }
        bool RunInParallel { get; set; }
        List<int> SelectedFolders { get; set; }
        List<string> Codes { get; set; }
        List<bool> Switches { get; set; }
        List<double?> Values { get; set; }
    }
    /// <summary>
    /// Apart from the LogProgress method, every member is get-only, so callers of this contract can
    /// only read these values, never set them.
    /// </summary>
    public interface IDataMigrationSettings
    {
        INorrorelClientContext ClientContext { get; }
        INorrorelApiClient Bx3MigrationApiClient { get; }
        IQueuedBackendClient Bx3MigrationQueuedBackendClient { get; }
        string ConnectionString { get; }
        int BatchSize { get; }
        int ParallelBatches { get; }
        int EnglishDataLanguageId { get; }
        Domain.NorrorelEnums.BestmixMigrationType MigrationType { get; }
        string SourceCode { get; }
        DateTime? ModifiedSince { get; }
        DateTime? ModifiedTill { get; }
        bool OnlyItemsAvailableForTheCloud { get; }
        string ApplicationTypeName { get; }
        int? LogMessages { get; }
        void LogProgress(string message);
        bool UseArticles { get; }
        bool OnlyNew { get; }
        bool DefaultBackend { get; }
        int? UnitSystemId { get; }
    }
    public interface IDataMigrator<T>
    {
        Task DoDataMigration(IDataMigrationOptions<T> options);
    }
    public interface IFolderMapping
    {
        string GroupCode { get; set; }
    }
}
