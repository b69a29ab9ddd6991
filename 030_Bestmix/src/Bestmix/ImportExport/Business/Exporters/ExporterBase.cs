/*
 * Base class for exporters that turn domain objects into import/export records, each paired with
 * an output file path, and collect a log without repeated entries. Initialize must run first,
 * because it sets the business services, the export helper and the log key set that every export
 * step relies on. A run calls the subclass's BeforeExport hooks and then maps each object in turn.
 * For each object, DoExport fills in the audit fields and stamps that object's type and key onto
 * log entries added while it was processed. Results, log and an overall success flag come back
 * together in one ExportResult.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Business.Exporters
{
    public abstract class ExporterBase<TDomainObject, TImportExport> : IExporter<IListObject>
        where TDomainObject : class, IDomainObject
        where TImportExport : class, IImportExport
    {
        /// <summary>
        /// Replaced with a new list at the start of each run; entries are only recorded while it is
        /// non-null.
        /// </summary>
        private List<ImportExportLog> _log;
        /// <summary>
        /// Created only in Initialize and never cleared, so a log key recorded in one run is also
        /// skipped in later runs.
        /// </summary>
        private HashSet<string> _logHash;
        protected IBestmixSharedBusinessServices BusinessServices;
        protected ExportHelper ExportHelper;

        public abstract Task<ExportResult> Export(Configuration configuration);
        public abstract Task<string> CreateLogDomainKey<T>(T domainObject, Configuration configuration) where T : class, IDomainObject;
        public abstract Task BeforeExport(Configuration configuration);
        public abstract Task<TResult> Map<T, TResult>(T domainObject, Configuration configuration) where T : class, IDomainObject where TResult : class, IImportExport;

        /// <summary>
        /// Must be called before any export: Log would fail on a null key set, and DoExport reads
        /// BusinessServices and ExportHelper.
        /// </summary>
        public void Initialize(IBestmixSharedBusinessServices businessServices, ConcurrentDictionary<int, CrossReferenceTable> crossReferenceTablesById)
        {
            BusinessServices = businessServices;
            ExportHelper = new ExportHelper(businessServices, crossReferenceTablesById);
            _logHash = new HashSet<string>();
        }

        public async Task<ExportResult> GetMainExportResult(Configuration configuration, List<TDomainObject> domainObjects)
        {
            // The configuration-only hook runs only from the "Main" entry points, before the
            // per-run hook that receives the objects.
            await BeforeExport(configuration);
            var result = await GetExportResult<TDomainObject, TImportExport>(configuration, domainObjects, true);

            return result;
        }

        public async Task<ExportResult> GetExportResult<T, TResult>(Configuration configuration, List<T> domainObjects, bool applyPlaceholders)
            where T : class, IDomainObject
            where TResult : class, IImportExport
        {
            var success = true;
            _log = [];
            var exportData = new List<ImportExportWithFilePath>();

            // ToDictionary throws on duplicate Ids, so all objects in one run need distinct Ids.
            await BeforeExport(configuration, domainObjects.ToDictionary(x => x.Id));

            foreach (var domainObject in domainObjects)
            {
                // A failed object does not stop the loop; it only makes the overall Success false.
                if (!await DoExport<T, TResult>(configuration, domainObject, exportData, applyPlaceholders))
                    success = false;
            }

            return new ExportResult { Log = _log, ExportData = exportData, Success = success };
        }

        /// <summary>
        /// Follows the same steps as GetMainExportResult.
        /// </summary>
        public async Task<ExportResult> InitializedGetMainExportResult(Configuration configuration, List<TDomainObject> domainObjects)
        {
            await BeforeExport(configuration);
            var result = await InitializedGetExportResult<TDomainObject, TImportExport>(configuration, domainObjects, true);

            return result;
        }

        public async Task<ExportResult> InitializedGetExportResult<T, TResult>(Configuration configuration, List<T> domainObjects, bool applyPlaceholders)
            where T : class, IDomainObject
            where TResult : class, IImportExport
        {
            var success = true;
            _log = [];
            var exportData = new List<ImportExportWithFilePath>();

            await BeforeExport(configuration, domainObjects.ToDictionary(x => x.Id));

            foreach (var domainObject in domainObjects)
            {
                if (!await DoExport<T, TResult>(configuration, domainObject, exportData, applyPlaceholders))
                    success = false;
            }

            return new ExportResult { Log = _log, ExportData = exportData, Success = success };
        }

        private async Task<bool> DoExport<T, TResult>(Configuration configuration, T domainObject, List<ImportExportWithFilePath> exportData, bool applyPlaceholders)
            where T : class, IDomainObject
            where TResult : class, IImportExport
        {
            var success = true;

            if (domainObject != null)
            {
                // A null mapping marks the object as failed, but its log entries are still stamped
                // and nothing is added to exportData.
                var map = await Map<T, TResult>(domainObject, configuration);

                if (map == null)
                    success = false;

                if (map is IHasImportExportAuditFields export)
                    if (domainObject is IHasAuditFields audit)
                    {
                        var createdByUser = audit.CreatedBy;
                        var modifiedByUser = audit.ModifiedBy;

                        try
                        {
                            // User ids are turned into names through the cache key "key_{id}"; if
                            // the lookup throws, the raw id is kept, and if it finds nothing the
                            // name becomes null.
                            createdByUser = BusinessServices.ListObjectCache.Get<ListUser>($"key_{audit.CreatedBy}")?.Name;
                        }
                        catch
                        {
                            createdByUser = audit.CreatedBy;
                        }

                        try
                        {
                            modifiedByUser = BusinessServices.ListObjectCache.Get<ListUser>($"key_{audit.ModifiedBy}")?.Name;
                        }
                        catch
                        {
                            modifiedByUser = audit.ModifiedBy;
                        }

                        // Audit times are stored in UTC and written out in the machine's local
                        // time zone.
                        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);
                        export.CreatedBy = createdByUser;
                        export.CreatedOn = TimeZoneInfo.ConvertTimeFromUtc(audit.CreatedOn, timeZoneInfo);
                        export.ModifiedBy = modifiedByUser;
                        export.ModifiedOn = TimeZoneInfo.ConvertTimeFromUtc(audit.ModifiedOn, timeZoneInfo);
                    }

                var id = await CreateLogDomainKey(domainObject, configuration);
                // Entries that still lack a type name were added while this object was being
                // processed, since earlier objects' entries were already stamped in their own
                // pass.
                foreach (var log in _log.Where(x => x.DomainTypeName == null))
                {
                    log.DomainTypeName = NorrorelDomainType.GetByType(typeof(T)).Name;
                    log.DomainKey = ExportHelper.CreateLogDomainKey(id);
                }

                if (map != null)
                    exportData.Add(new ImportExportWithFilePath
                    {
                        Id = domainObject.Id, ImportExport = map, FilePath = applyPlaceholders ? ApplyPlaceholders(configuration.Settings.ExportFile, map, domainObject) : null
                    });
            }

            return success;
        }
        /// <summary>
        /// Default hook does nothing; overrides get the run's objects keyed by Id.
        /// </summary>
        public virtual async Task BeforeExport<T>(Configuration configuration, Dictionary<int, T> domainObjects) where T : class, IDomainObject
        {
            await Task.CompletedTask;
        }

        public virtual string ApplyPlaceholders<T, TResult>(string path, TResult importExport, T domainObject) where T : class, IDomainObject where TResult : class, IImportExport
        {
            // A null path stays null, and the placeholders are never applied to it.
            if (path == null)
                return null;

            // The clock is read on every call, so objects in the same run can end up with
            // different %Time% values; for example, 14:05:09 gives "140509".
            var now = NorrorelDateTime.UtcNow.ToLocalTime();
            path = path.ApplyPlaceholder("%Time%", now.ToString("HHmmss"));
            path = path.ApplyPlaceholder("%Date%", now.ToString("yyyyMMdd"));
            path = path.ApplyPlaceholder("%Name%", BusinessServices.Context.Session.UserFullname);
            path = path.ApplyPlaceholder("%WindowsUser%", Environment.UserName);

            return path;
        }
        #region Logging
        public bool IsCodeInfoValidAndLog(CodeInfo codeInfo)
        {
            // Each entry is passed through Log, so duplicate keys are skipped, but the result
            // still counts the original entries.
            codeInfo.Log.ForEach(Log);

            // True only when the CodeInfo held no log entries at all.
            return codeInfo.Log.Count == 0;
        }

        public void Log(string logDomainKey, string subTypeName, NorrorelTranslateToken token)
        {
            // Only the sub-domain fields are set here; DoExport fills in DomainTypeName and
            // DomainKey afterwards.
            Log(new ImportExportLog
            {
                SubDomainKey = logDomainKey,
                SubDomainTypeName = subTypeName,
                TokenName = token.Name
            });
        }

        private void Log(ImportExportLog importExportLog)
        {
            if (_log == null || importExportLog == null)
                return;

            var k = importExportLog.Key;
            // The Key is used for removing duplicates: an entry whose key was already seen is
            // dropped.
            if (!_logHash.Add(k)) return;
            _log.Add(importExportLog);
        }
        #endregion
    }
}
