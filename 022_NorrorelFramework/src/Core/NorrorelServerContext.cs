/*
 * The server-side context. It holds request-level properties, a store of objects keyed by their
 * exact generic type (TryGet/Set), and two caches: available data languages and application
 * settings. Each cache is filled on its first Cache call by running the loader registered through
 * the matching Setup method, unless a SetCached call filled it first. One of those must happen
 * before the first Cache call, or a null loader is invoked. Current casts the ambient
 * NorrorelContext.Current to this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.Core
{
    public class NorrorelServerContext : NorrorelContextBase, INorrorelServerContext
    {
        private readonly Dictionary<Type, object> _items = new Dictionary<Type, object>();
        private Func<Task<IEnumerable<IListObject>>> _cacheAvailableDataLanguagesFunc;
        private Func<Task<IEnumerable<IDomainObject>>> _cacheApplicationSettingsFunc;
        private List<IDataLanguage> _cachedAvailableDataLanguages;
        private Dictionary<string, IApplicationSetting> _cachedApplicationSettings;

        /// <summary>
        /// Throws InvalidCastException when the current context is not a server context.
        /// </summary>
        public static NorrorelServerContext Current => (NorrorelServerContext)NorrorelContext.Current;

        public IApiFilter ApiFilter { get; set; }
        public string ClientApplication { get; set; }
        public string ClientApplicationVersion { get; set; }
        public string LongRunningTaskId { get; set; }
        public string ConnectionString { get; set; }
        public string RequestUri { get; set; }
        
        public List<EntityNotification> EntityNotifications { get; } = new List<EntityNotification>();

        /// <summary>
        /// Reads configuration on each access. A missing value converts to false, and any string
        /// other than "true" or "false" (any case) throws FormatException.
        /// </summary>
        public bool RunsInCloud => Convert.ToBoolean(ConfigurationAppSettings.Get("RunsInCloud"));

        public TimeZoneInfo CurrentTimeZone
        {
            get
            {
                if (!string.IsNullOrEmpty(CurrentTimeZoneId))
                {
                    // An id that is not known to the system throws TimeZoneNotFoundException. A
                    // null or empty id falls back to the server's local zone.
                    return TimeZoneInfo.FindSystemTimeZoneById(CurrentTimeZoneId);
                }

                return TimeZoneInfo.Local;
            }
        }

        public override bool RunsOnClientSide => false;

        public System.Collections.Generic.List<IDataLanguage> CacheAvailableDataLanguages()
        {
            // The loader runs once, on a thread-pool thread, and the caller blocks on its result.
            // GetResult rethrows the loader's own exception rather than an AggregateException. An
            // empty list counts as loaded and is not fetched again.
            _cachedAvailableDataLanguages ??=
                Task.Run(async () => (await _cacheAvailableDataLanguagesFunc()).Cast<IDataLanguage>().ToList()).GetAwaiter().GetResult();

            return _cachedAvailableDataLanguages;
        }

        public Dictionary<string, IApplicationSetting> CacheApplicationSettings()
        {
            // ToDictionary throws ArgumentException if two settings share a Key. Each loaded
            // object must implement IApplicationSetting or the cast throws.
            _cachedApplicationSettings ??=
                Task.Run(async () => (await _cacheApplicationSettingsFunc()).Cast<IApplicationSetting>().ToDictionary(x => x.Key, x => x)).GetAwaiter().GetResult();

            return _cachedApplicationSettings;
        }

        public void SetupAvailableLanguageCaching(Func<Task<IEnumerable<IListObject>>> cacheAvailableDataLanguagesFunc)
        {
            _cacheAvailableDataLanguagesFunc = cacheAvailableDataLanguagesFunc;
        }

        public void SetupApplicationSettingsCaching(Func<Task<IEnumerable<IDomainObject>>> cacheApplicationSettingsFunc)
        {
            _cacheApplicationSettingsFunc = cacheApplicationSettingsFunc;
        }

        /// <summary>
        /// Replaces the cache outright. Passing null makes the next CacheApplicationSettings call
        /// run the loader again.
        /// </summary>
        public void SetCachedApplicationSettings(Dictionary<string, IApplicationSetting> applicationSettings)
        {
            _cachedApplicationSettings = applicationSettings;
        }

        public void SetCachedAvailableDataLanguages(List<IDataLanguage> languages)
        {
            _cachedAvailableDataLanguages = languages;
        }

        /// <summary>
        /// Lookup is by exact typeof(T): a value stored with Set&lt;Derived&gt; is not found by
        /// TryGet&lt;Base&gt;. A null stored with Set returns true with a null value.
        /// </summary>
        public bool TryGet<T>(out T value) where T : class
        {
            if (_items.TryGetValue(typeof(T), out var valueObj))
            {
                value = (T)valueObj;
                return true;
            }

            value = default;
            return false;
        }

        public void Set<T>(T value) where T : class
        {
            _items[typeof(T)] = value;
        }
    }
}
