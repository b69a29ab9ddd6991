/*
 * Gathers concurrent per-type dictionaries, per-type semaphores, a string map and a
 * SequencePerDomainType in one object; each starts empty and get-only properties never replace
 * them, so all holders share the same entries.
 */
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using System.Collections.Concurrent;

namespace Norrorel.Framework.ApiClient.Cache;

public class ClientCacheSharedState
{
    public ConcurrentDictionary<Type, IEnumerable<IListObject>> ObservableCache { get; } = [];
    public ConcurrentDictionary<Type, ConcurrentDictionary<int, IListObject>> DictionaryCache { get; } = [];
    public ConcurrentDictionary<Type, ConcurrentDictionary<string, int>> DictionaryCacheIdByDomainKey { get; } = [];

    public ConcurrentDictionary<Type, SemaphoreSlim> Semaphores { get; } = [];
    public ConcurrentDictionary<string, string> CreatedByModifiedByUsernames { get; } = [];

    public SequencePerDomainType SequencePerDomainType { get; } = new();
}
