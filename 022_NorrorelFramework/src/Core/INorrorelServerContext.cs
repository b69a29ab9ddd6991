/*
 * Extends INorrorelContext with request data (API filter, client application and its version,
 * long-running task id, connection string, request URI and a cloud flag), caching of data
 * languages and application settings, and a list of entity notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.Core;

public interface INorrorelServerContext : INorrorelContext
{
  IApiFilter ApiFilter { get; set; }
  string ClientApplication { get; set; }
  string ClientApplicationVersion { get; set; }
  string LongRunningTaskId { get; set; }
  string ConnectionString { get; }
  string RequestUri { get; }
  bool RunsInCloud { get; }
  List<IDataLanguage> CacheAvailableDataLanguages(); 
  Dictionary<string, IApplicationSetting> CacheApplicationSettings();
  /// <summary>
  /// Receives a loader that yields settings asynchronously as IDomainObject items.
  /// SetCachedApplicationSettings, by contrast, takes a dictionary that is already built and keyed
  /// by string.
  /// </summary>
  void SetupApplicationSettingsCaching(Func<Task<IEnumerable<IDomainObject>>> cacheApplicationSettingsFunc);
  void SetCachedApplicationSettings(Dictionary<string,IApplicationSetting> applicationSettings);
  /// <summary>
  /// Set and TryGet hide the members of the same name in INorrorelContext.
  /// </summary>
  new void Set<T>(T value) where T : class;

  new bool TryGet<T>(out T value) where T : class;

  List<EntityNotification> EntityNotifications { get; }
}
