/*
 * Keeps client-side copies of list objects per list object type in a shared state object: an
 * observable collection per type, an id-to-object dictionary built from it, and a domain-key-to-id
 * index that is built only when a domain key lookup first needs it. Reads load a whole type on
 * first use by blocking on the list fetcher. Ids that are not cached can be fetched through a
 * custom get-by-ids API function, or else turned into a placeholder with no permissions. GetList,
 * AddToCache and ReplaceList change a type's structures under that type's semaphore.
 * UpdateForNotification applies server notifications in sequence order under its own lock, keeping
 * the collection, the dictionary and the domain key index in step.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainClassAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using System.Collections;
using System.Collections.Concurrent;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.ApiInterfaces;

namespace Norrorel.Framework.ApiClient.Cache
{
	/// <summary>
	/// Every read starts from a lazy load, and every write keeps the same three per-type structures
	/// of the shared state consistent with each other.
	/// </summary>
	public class ListObjectClientCache: IListObjectClientCache, IHandleEntityNotifications
	{
		/// <summary>
		/// When true, a cache miss yields null instead of a placeholder object, because
		/// CreateDummySecurityBlockedObject returns null before creating anything.
		/// </summary>
		public bool DisableCreationOfBlockedEntities { get; set; }

		/// <summary>
		/// All cache dictionaries, semaphores, sequences and interned user names live here, so
		/// every holder of the same state object sees this instance's changes.
		/// </summary>
		private ClientCacheSharedState _sharedState;

		/// <summary>
		/// Used only by CustomCacheListObjects, which passes the function named by the type's
		/// CustomGetByIds attribute, the domain type, 0, the id list and no progress handler.
		/// </summary>
		private readonly Func<NorrorelApiFunction, NorrorelDomainType, int, FunctionArgument, IProgressNotificationHandler, Task<FunctionResponse>> _functionExecutor;
		/// <summary>
		/// Always called with null as the second argument here, which requests the full list of the
		/// type.
		/// </summary>
		private readonly Func<Type, int?, Task<IEnumerable<IListObject>>> _apiListFetcher;
		/// <summary>
		/// Applied to every fetched batch before it is cached; in notification handling the
		/// returned sequence is discarded and only the call is made.
		/// </summary>
		private readonly Func<Type, IEnumerable<IListObject>, IEnumerable<IListObject>> _secureListObjects;

		/// <summary>
		/// Serializes whole notification batches and is separate from the per-type semaphores used
		/// by GetList, AddToCache and ReplaceList.
		/// </summary>
		private SemaphoreSlim _notificationLock = new(1, 1);

		/// <summary>
		/// Function to reconnect signalr if connection is broken. Should only reconnect on this instance
		/// </summary>
		public Func<Task> ReconnectIfNeeded { get; set; } = () => Task.CompletedTask;

		/// <summary>
		/// Only stores the state and delegates; nothing is fetched until the first read of a type.
		/// </summary>
		public ListObjectClientCache(ClientCacheSharedState sharedState,
										Func<NorrorelApiFunction, NorrorelDomainType, int, FunctionArgument, IProgressNotificationHandler, Task<FunctionResponse>> functionExecutor,
										Func<Type, int?, Task<IEnumerable<IListObject>>> apiListFetcher,
										Func<Type, IEnumerable<IListObject>, IEnumerable<IListObject>> secureListObjects)
		{
			_sharedState = sharedState;
			_functionExecutor = functionExecutor;
			_secureListObjects = secureListObjects;
			_apiListFetcher = apiListFetcher;
		}


		/// <summary>
		/// The DictionaryCache entry is the marker for a loaded type, so a type is fetched only
		/// when it has no id dictionary yet.
		/// </summary>
		private void LazyCacheListObjects(Type listObjectType)
		{
			if (!_sharedState.DictionaryCache.ContainsKey(listObjectType))
			{
				NorrorelTracker.Debug.Log(NorrorelTrackCategory.WarmCache, $"ClientCache Lazy loading listobjects of type {listObjectType.Name}");
				GetListAndWait(listObjectType);
			}
		}
		/// <summary>
		/// Runs the async GetList on the thread pool and blocks the caller until it finishes;
		/// failures surface as an AggregateException from Wait. forceRefetch is false, so a list
		/// already present in ObservableCache is not fetched again.
		/// </summary>
		private void GetListAndWait(Type listObjectType) => Task.Run(() => GetList(listObjectType, false)).Wait();

		/// <summary>
		/// Builds the domain key index from the id dictionary the first time a type is looked up by
		/// domain key, loading the type first if needed.
		/// </summary>
		private void LazyCacheListObjectsByDomainKey(Type listObjectType)
		{
			if (!_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
			{
				NorrorelTracker.Debug.Log(NorrorelTrackCategory.WarmCache, $"ClientCache Lazy loading listobjects by domainkey of type {listObjectType.Name}");
				LazyCacheListObjects(listObjectType);
				// Keys are compared case-insensitively; when ids 3 and 7 carry "ABC" and "abc",
				// one key is kept and it maps to whichever object the dictionary's Values
				// enumerate first.
				_sharedState.DictionaryCacheIdByDomainKey[listObjectType] = _sharedState.DictionaryCache[listObjectType]
																			.Values.GroupBy(p => p.DomainKey, StringComparer.OrdinalIgnoreCase)
																			.ToConcurrentDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
			}
		}


		/// <summary>
		/// Returns one entry per requested id, in request order and with duplicates repeated; a
		/// missing id yields a placeholder or null.
		/// </summary>
		public List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject
		{
			Type listObjectType = typeof(T);
			List<T> result = new List<T>();
			LazyCacheListObjects(listObjectType);
			ConcurrentDictionary<int, IListObject>? dict = _sharedState.DictionaryCache.GetValueForKey(listObjectType);

			// Missing ids of custom-cached types are fetched first. AddToCache writes them into
			// the dictionary instance obtained here, because it gets that instance through
			// GetOrAdd, so the lookups below find them.
			var idsNotCached = this.HandleCustomCachedListObjects(ids, listObjectType, dict);

			(idsNotCached ?? ids).ForEach((int id) =>
			{
				T? listObject = dict?.GetValueForKey(id) as T;
				if (listObject == null)
				{
					result.Add(this.CreateDummySecurityBlockedObject(listObjectType, id) as T ?? null);
				}
				else
				{
					result.Add(listObject);
				}
			});

			return result;
		}


		/// <summary>
		/// Non-generic twin of Get&lt;T&gt;(ids), with the same ordering and placeholder rules.
		/// </summary>
		public IList<IListObject> Get(Type listObjectType, IEnumerable<int> ids)
		{
			List<IListObject> result = new List<IListObject>();
			LazyCacheListObjects(listObjectType);
			ConcurrentDictionary<int, IListObject>? dict = _sharedState.DictionaryCache.GetValueForKey(listObjectType);

			var idsNotCached = this.HandleCustomCachedListObjects(ids, listObjectType, dict);

			(idsNotCached ?? ids).ForEach((int id) =>
			{
				IListObject? listObject = dict?.GetValueForKey(id);
				if (listObject == null)
				{
					result.Add(this.CreateDummySecurityBlockedObject(listObjectType, id));
				}
				else
				{
					result.Add(listObject);
				}
			});

			return result;
		}

		/// <summary>
		/// Returns null for types without custom caching, and the caller then enumerates its own
		/// ids. Otherwise it returns all requested ids as a list, not only the missing ones.
		/// Example: ids [1,2,3] with 1 and 3 cached fetches [2] and returns [1,2,3].
		/// </summary>
		private List<int>? HandleCustomCachedListObjects(IEnumerable<int> ids, Type listObjectType, IDictionary<int, IListObject>? dict)
		{

			List<int>? idsNotCached = null;
			if (NorrorelMetaModel.HasCustomCaching(listObjectType))
			{
				CustomGetByIdsAttribute customCaching = listObjectType.GetAttribute<CustomGetByIdsAttribute>();
				// Reuses the caller's list when it already is one, so a lazy sequence is
				// enumerated only once here.
				idsNotCached = ids as List<int> ?? new List<int>(ids);
				// With no id dictionary for the type, every requested id counts as not cached.
				List<int> notCachedIds = dict == null ? idsNotCached : idsNotCached!.Where(id => !dict.ContainsKey(id)).ToList();
				if (notCachedIds.Any())
				{
					CustomCacheListObjectsAndWait(listObjectType, notCachedIds, customCaching);
				}
			}

			return idsNotCached;

		}

		/// <summary>
		/// Blocks the caller on a thread-pool run of the custom fetch.
		/// </summary>
		private void CustomCacheListObjectsAndWait(Type listObjectType, List<int> notCachedIds, CustomGetByIdsAttribute customCaching)
		{
			Task.Run(() => this.CustomCacheListObjects(listObjectType, notCachedIds, customCaching)).Wait();
		}



		/// <summary>
		/// The as cast gives null when the cached collection does not implement
		/// IEnumerable&lt;T&gt;.
		/// </summary>
		public IEnumerable<T> Get<T>() where T : class, IListObject => this.Get(typeof(T)) as IEnumerable<T>;


		/// <summary>
		/// Returns the live observable collection stored in the cache, not a copy, so notification
		/// changes later show up in it; it is null when nothing was stored for the type.
		/// </summary>
		public IEnumerable<IListObject> Get(Type listObjectType)
		{
			LazyCacheListObjects(listObjectType);
			return _sharedState.ObservableCache.GetValueForKey(listObjectType);
		}

		public Task CacheListObjects(Type type, IEnumerable<int> ids)
		{
			return Task.CompletedTask;
		}

		public Task CacheListObjects<T>(IEnumerable<int> ids) where T : class, IListObject => this.CacheListObjects(typeof(T), ids);

		public Task CacheListObjects(Type type)
		{
			return Task.CompletedTask;
		}

		public Task CacheListObjects<T>() where T : class, IListObject => this.CacheListObjects(typeof(T));

		public T Get<T>(int id) where T : class, IListObject => (T)this.Get(typeof(T), id);

		public T Get<T>(int id, bool createBlockBySecurityIfNotFound = true) where T : class, IListObject => (T)this.Get(typeof(T), id, createBlockBySecurityIfNotFound);

		/// <summary>
		/// The public id path always allows a custom fetch for misses.
		/// </summary>
		public IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound = true) => this.Get(listObjectType, id, createBlockBySecurityIfNotFound, allowCustomCaching: true);

		public T Get<T>(string domainKey) where T : class, IListObject => (T)this.Get(typeof(T), domainKey);

		public IListObject Get(Type listObjectType, string domainKey) => this.Get(listObjectType, domainKey, createBlockBySecurityIfNotFound: true, allowCustomCaching: true);

		/// <summary>
		/// An unknown domain key becomes id 0, and CreateDummySecurityBlockedObject returns null
		/// for 0, so an unknown key always yields null even when placeholders are requested.
		/// </summary>
		private IListObject Get(Type listObjectType, string domainKey, bool createBlockBySecurityIfNotFound, bool allowCustomCaching)
		{
			LazyCacheListObjectsByDomainKey(listObjectType);
			int? id = _sharedState.DictionaryCacheIdByDomainKey.GetValueForKey(listObjectType)?.GetValueForKey(domainKey);
			return this.Get(listObjectType, id ?? 0, createBlockBySecurityIfNotFound, allowCustomCaching);
		}

		/// <summary>
		/// A custom fetch happens only for a miss with a positive id. Notification handling passes
		/// false for both flags, so it gets null for objects that are not cached, with no network
		/// call and no placeholder.
		/// </summary>
		private IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound, bool allowCustomCaching)
		{
			LazyCacheListObjects(listObjectType);

			IListObject? listObject = _sharedState.DictionaryCache.GetValueForKey(listObjectType)?.GetValueForKey(id);

			if (listObject == null && id > 0 && allowCustomCaching && NorrorelMetaModel.HasCustomCaching(listObjectType))
			{
				CustomGetByIdsAttribute customCaching = listObjectType.GetAttribute<CustomGetByIdsAttribute>();
				List<int> listObjectIds = new List<int> { id };
				// SingleOrDefault throws when the function returns more than one object for the
				// single id.
				listObject = this.CustomCacheListObjects(listObjectType, listObjectIds, customCaching).SingleOrDefault();
			}

			if (listObject == null && createBlockBySecurityIfNotFound)
			{
				return this.CreateDummySecurityBlockedObject(listObjectType, id);
			}

			return listObject;
		}

		/// <summary>
		/// Blocks on .Result. The objects that come back are secured and merged through AddToCache,
		/// and the deserialized list itself is returned.
		/// </summary>
		private IEnumerable<IListObject> CustomCacheListObjects(Type listObjectType, List<int> listObjectIds, CustomGetByIdsAttribute customCaching)
		{
			return Task.Run(async () =>
			{
				FunctionResponse result = await _functionExecutor(NorrorelApiFunction.GetByName(customCaching.GetEntitiesByIdFunctionName),
					NorrorelDomainType.GetByType(listObjectType), 0,
					new FunctionArgument().WithIntList(listObjectIds),
					null);

				// Deserializes into a List of the runtime list object type, so the cast to
				// IEnumerable<IListObject> holds through covariance.
				Type genericObservableCollectionType = typeof(List<>).MakeGenericType(listObjectType);
				IEnumerable<IListObject> listObjects = (IEnumerable<IListObject>)result.Result.Json.FromJson(genericObservableCollectionType);


				if (!listObjects.IsNullOrEmpty())
				{
					IEnumerable<IListObject> securedListObjects = _secureListObjects(listObjectType, listObjects);
					await this.AddToCache(listObjectType, securedListObjects);
				}

				return listObjects;


			}).Result;
		}

		/// <summary>
		/// Returns null when placeholders are disabled or the id is 0 or int.MinValue. Otherwise it
		/// builds a new instance with the id set and converts it to its form without permissions. A
		/// type that is not a ListObject raises the NorrorelException.
		/// </summary>
		private IListObject CreateDummySecurityBlockedObject(Type listObjectType, int id)
		{
			if (this.DisableCreationOfBlockedEntities || id == 0 || id == int.MinValue) return null;

			ListObject? listObject = Activator.CreateInstance(listObjectType) as ListObject;
			if (listObject == null)
			{
				throw new NorrorelException(NorrorelExceptionCode.Internal, $"could not create a 'blocked' object of type '{listObjectType.Name}' ");
			}

			listObject.Id = id;
			listObject.ConvertToObjectWithoutPermissions(forRetrievalById: true);
			return listObject;
		}

		/// <summary>
		/// The as cast gives null when the cached collection is not an IList&lt;T&gt;.
		/// </summary>
		public async Task<IList<T>?> GetList<T>(bool forceRefetch = false) where T : class, IListObject =>
																(await GetList(typeof(T), forceRefetch)) as IList<T>;

		/// <summary>
		/// Any type is first mapped to its domain type's list object type, and DomainOnly types
		/// return null. The list is checked, the type's semaphore is taken, and the list is checked
		/// again, so concurrent first reads fetch once: a second caller waits, then finds the list
		/// filled and returns it. With forceRefetch every caller fetches.
		/// </summary>
		public async Task<IEnumerable<IListObject>?> GetList(Type type, bool forceRefetch = false)
		{
			NorrorelDomainType domainType = NorrorelDomainType.GetByType(type);

			if (domainType.Category == NorrorelDomainCategory.DomainOnly)
			{
				return null;
			}

			Type listObjectType = domainType.ListObjectType!;

			listObjectType.Is<IListObject>(true);
			IEnumerable<IListObject>? cachedList = _sharedState.ObservableCache.GetValueForKey(listObjectType);
			if ((cachedList == null) || forceRefetch)
			{
				SemaphoreSlim semaphore = this.GetSemaphore(listObjectType);
				await semaphore.WaitAsync();
				try
				{
					cachedList = _sharedState.ObservableCache.GetValueForKey(listObjectType);
					if ((cachedList == null) || forceRefetch)
					{
						cachedList = await this.GetListNotThreadSafe(listObjectType, cachedList);
					}
				}
				finally
				{
					semaphore.Release();
				}


			}

			return cachedList;
		}

		/// <summary>
		/// Callers must hold the type's semaphore. The first load creates a generic observable
		/// collection through reflection and stores it. Later loads replace its contents in place,
		/// so holders of the collection keep the same instance. The id dictionary is rebuilt as a
		/// new instance, but the domain key index is left as it is.
		/// </summary>
		private async Task<IEnumerable<IListObject>> GetListNotThreadSafe(Type listObjectType, IEnumerable<IListObject>? cachedList)
		{
			IEnumerable<IListObject>? newList = await _apiListFetcher(listObjectType, null);
			IEnumerable<IListObject>? securedList = _secureListObjects(listObjectType, newList);

			if (cachedList == null)
			{
				INorrorelObservableCollection? theObservableCollection = (INorrorelObservableCollection)Activator.CreateInstance(typeof(NorrorelObservableCollection<>).MakeGenericType(listObjectType))!;
				theObservableCollection.AddRange(securedList, null);
				cachedList = (IEnumerable<IListObject>)theObservableCollection;
				_sharedState.ObservableCache[listObjectType] = cachedList;
			}
			else
			{
				((INorrorelObservableCollection)cachedList).ReplaceAll(securedList);
			}

			// Code still holding the previous dictionary instance does not see this rebuilt one.
			_sharedState.DictionaryCache[listObjectType] = _sharedState.ObservableCache[listObjectType]?.ToConcurrentDictionary(x => x.Id, x => x);
			this.SingularizeUsernameInstances(cachedList);
			return cachedList;
		}

		/// <summary>
		/// Semaphores, notification sequences and interned names survive. The next read of any type
		/// reloads it and creates a new collection instance, and earlier holders keep the old one,
		/// which is no longer updated.
		/// </summary>
		public void InvalidateAllCache()
		{
			_sharedState.ObservableCache.Clear();
			_sharedState.DictionaryCache.Clear();
			_sharedState.DictionaryCacheIdByDomainKey.Clear();
		}

		/// <summary>
		/// The key must be the list object type as stored; unlike GetList, no mapping through
		/// NorrorelDomainType happens here.
		/// </summary>
		public void InvalidateCache(Type type)
		{
			if (type == null) return;

			_sharedState.ObservableCache.TryRemove(type, out _);
			_sharedState.DictionaryCache.TryRemove(type, out _);
			_sharedState.DictionaryCacheIdByDomainKey.TryRemove(type, out _);
		}
		public async Task RefetchAllCache()
		{
			// The keys are snapshotted with ToList, and the types are then refetched one after
			// another.
			foreach (Type type in _sharedState.ObservableCache.Keys.ToList())
			{
				await this.GetList(type, true);
			}
		}

		public Task AddToCache<T>(T listObject) where T : IListObject => this.AddToCache(new List<IListObject>() { listObject });

		public Task AddToCache(Type type, IListObject listObject) => this.AddToCache(type, new List<IListObject>() { listObject });

		/// <summary>
		/// typeof(T) becomes the cache key, and OfType drops null elements.
		/// </summary>
		public async Task AddToCache<T>(IEnumerable<T> listObjects) where T : IListObject => await this.AddToCache(typeof(T), listObjects.OfType<IListObject>());


		/// <summary>
		/// Types not yet cached are loaded first. Entries are then upserted by Id, and the whole
		/// collection is replaced with the dictionary's values, so its order follows dictionary
		/// enumeration.
		/// </summary>
		public async Task AddToCache(Type listObjectType, IEnumerable<IListObject> listObjects)
		{
			if (NorrorelDomainType.GetByType(listObjectType).Category == NorrorelDomainCategory.DomainOnly) return;

			listObjectType.Is<IListObject>(true);

			// User names are interned before the lock is taken.
			this.SingularizeUsernameInstances(listObjects);

			SemaphoreSlim semaphore = this.GetSemaphore(listObjectType);
			await semaphore.WaitAsync();
			try
			{
				IEnumerable<IListObject>? existingList = _sharedState.ObservableCache.GetValueForKey(listObjectType);
				if (existingList == null)
				{
					// Lazy cache the list
					existingList = await this.GetListNotThreadSafe(listObjectType, existingList!);
				}

				// Updates go into the dictionary instance already stored for the type, so readers
				// that hold it see them.
				ConcurrentDictionary<int, IListObject> dict = _sharedState.DictionaryCache.GetOrAdd(listObjectType, _ => new ConcurrentDictionary<int, IListObject>());
				// Only a domain key index that already exists is maintained; one built later comes
				// from the dictionary anyway.
				if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
				{
					ConcurrentDictionary<string, int> dictIdByDomainKey = _sharedState.DictionaryCacheIdByDomainKey[listObjectType];
					var dictionaryObjects = listObjects.ToList();
					// First pass drops an old domain key only when it still maps to this id.
					// Example: cached id 5 with key "A", incoming id 5 with key "B": "A"→5 is
					// removed; if "A" mapped to 9, it is put back. The comparison is ordinal, so a
					// change from "a" to "A" also goes through this removal.
					dictionaryObjects.ForEach(listObject =>
					{
						if (dict.TryGetValue(listObject.Id, out IListObject? oldListObject) && oldListObject.DomainKey != listObject.DomainKey)
						{
							if (dictIdByDomainKey.TryRemove(oldListObject.DomainKey, out int id))
							{
								if (id != listObject.Id)
								{
									dictIdByDomainKey.TryAdd(oldListObject.DomainKey, id);
								}
							}
						}
					});

					// Second pass upserts the object and its key, so the last object with a given
					// key in the batch wins.
					dictionaryObjects.ForEach(listObject =>
					{
						dict[listObject.Id] = listObject;
						dictIdByDomainKey[listObject.DomainKey] = listObject.Id;
					});


				}
				else
				{
					listObjects.ForEach(listObject => dict[listObject.Id] = listObject);
				}
				((INorrorelObservableCollection)existingList).ReplaceAll(dict.Values);
			}
			finally
			{
				semaphore.Release();
			}
		}
		/// <summary>
		/// Static, so it is shared by all instances. It runs after each domain-type group with that
		/// group's notifications and the cached collection, which is null when the type is not
		/// cached, even when no notification changed anything.
		/// </summary>
		public static Func<NorrorelDomainType, List<EntityNotification>, INorrorelObservableCollection, Task>? CustomUpdateForNotification { get; set; }
		/// <summary>
		/// Notifications are ordered by Sequence and grouped per domain type, and one lock
		/// serializes batches. A notification that changes nothing is skipped, and the rest of the
		/// batch goes on.
		/// </summary>
		public async Task UpdateForNotification(List<EntityNotification> entityNotifications)
		{
			await _notificationLock.WaitAsync();

			try
			{
				// OrderBy is stable, and GroupBy keeps the order in which keys and elements first
				// appear. Example: 7(A), 5(B), 6(A) becomes group B [5], then group A [6, 7].
				var notificationsPerLOT = entityNotifications.OrderBy(x => x.Sequence)
																					  .GroupBy(x => x.DomainObjectType);

				foreach (var notifications in notificationsPerLOT)
				{
					NorrorelDomainType? domainType = NorrorelDomainType.GetByName(notifications.Key);
					// Unknown type names skip the whole group, custom callback included.
					if (domainType == null) continue;
					Type listObjectType = domainType.ListObjectType!;

					// A type that is not cached ignores its notifications entirely, sequence
					// tracking included; its first read fetches the full list anyway.
					INorrorelObservableCollection? existingList = _sharedState.ObservableCache.GetValueForKey(listObjectType) as INorrorelObservableCollection;

					foreach (EntityNotification notification in notifications)
					{
						if (existingList != null)
						{
							// A stored sequence of 0 means none has been recorded yet. Backup
							// notifications are neither checked nor recorded. Example: stored 41
							// and incoming 43 logs a warning, then 43 is stored and processing
							// continues.
							uint sequence = _sharedState.SequencePerDomainType.GetSequence(notification.DomainObjectType);
							if (!notification.IsBackup && sequence != 0)
							{
								if (sequence != notification.Sequence - 1)
								{
									string message = $"Notification gap or incorrect sequence detected : sequence {sequence} -> {notification.Sequence}. \n{notification.ToDebugString()}";
									NorrorelTracker.TrackTrace(NorrorelTrackCategory.WarmCache, message, NorrorelTrackSeverity.Warning);
								}
							}

							if (!notification.IsBackup)
							{
								_sharedState.SequencePerDomainType.SetSequence(notification.DomainObjectType, notification.Sequence);
							}

							// Null here means the object is not cached.
							IListObject? oldListObject = this.Get(listObjectType, notification.EntityId, false, false);
							IListObject? entity = notification.EntityJson?.Unzip()?.FromJson(listObjectType) as IListObject;
							Ensure.NotNull(entity, $"Got an entityNotification {notification.DisplayValue}, but the embedded entity was null ?");
							// The notification's EntityId overrides whatever id the embedded JSON
							// carried.
							entity!.Id = notification.EntityId;

							_secureListObjects(listObjectType, (new[] { entity }).AsEnumerable());

							switch (notification.Action)
							{
								// Hierarchical types are refetched whole through ReplaceList
								// instead of being patched.
								case EntityAction.Add:
									if (listObjectType.Is<IHierarchical>())
									{
										await this.ReplaceList(listObjectType);
									}
									else
									{
										// Duplicate adds are ignored, except in internal scope,
										// where the exception leaves the method: the rest of the
										// batch and the callback are skipped, and the finally
										// block releases the lock.
										if (oldListObject != null)
										{
											if (notification.IsBackup || notification.IsSelfOriginated)
											{
												break;
											}

											if (NorrorelApplication.CurrentApplication.IsInternalScope)
											{
												throw new NorrorelException(NorrorelExceptionCode.Internal, $"Receive EntityNotification for Add ({notification.DisplayValue} by {notification.CreatedBy}), but was already present in cache ?");
											}

											break;
										}

										// An entity with no permission is kept, in its form
										// without permissions, only when its type allows that;
										// otherwise the add is dropped.
										if (entity.Permission == EntityPermission.None)
										{
											if (entity is IPermissionNoneAllowed)
											{
												entity.ConvertToObjectWithoutPermissions();
											}
											else
											{
												break;
											}
										}

										existingList.Add(entity);
										// The indexer needs the type's id dictionary to exist; it
										// is created whenever the type's list is loaded.
										_sharedState.DictionaryCache[listObjectType][entity.Id] = entity;
										if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
										{
											_sharedState.DictionaryCacheIdByDomainKey[listObjectType][entity.DomainKey] = entity.Id;
										}
									}
									break;
								case EntityAction.Remove:
									if (listObjectType.Is<IHierarchical>())
									{
										await this.ReplaceList(listObjectType);
									}
									else
									{
										// Removing an object that is not cached is a no-op.
										if (oldListObject == null)
											break;

										existingList.Remove(oldListObject);
										// The domain key is removed only if it maps to this id; if
										// it pointed to another object, it is put back.
										if (_sharedState.DictionaryCache[listObjectType].TryRemove(oldListObject.Id, out IListObject? removedListObject))
										{
											if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
											{
												if (_sharedState.DictionaryCacheIdByDomainKey[listObjectType].TryRemove(removedListObject.DomainKey, out int id))
												{
													if (id != removedListObject.Id)
													{
														_sharedState.DictionaryCacheIdByDomainKey[listObjectType].TryAdd(removedListObject.DomainKey, id);
													}
												}
											}
										}
									}
									break;
								// Application settings are refetched and overwritten in place,
								// hierarchical types are refetched whole, and other types are
								// updated only when cached. An update for an object that is not
								// cached adds nothing.
								case EntityAction.Update:
									if (listObjectType.Is<IApplicationSetting>())
									{
										await this.UpdateAplicationSettings(listObjectType);
									}

									else if (listObjectType.Is<IHierarchical>())
									{
										await this.ReplaceList(listObjectType);
									}
									else
									{
										if (oldListObject != null)
										{
											if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
											{
												if (oldListObject.DomainKey != entity?.DomainKey)
												{
													ConcurrentDictionary<string, int> dict = _sharedState.DictionaryCacheIdByDomainKey[listObjectType];
													// If the old key pointed to a different id, it is
													// put back, so another object's mapping is kept.
													if (dict.TryRemove(oldListObject.DomainKey, out int id))
													{
														if (id != oldListObject.Id)
														{
															dict.TryAdd(oldListObject.DomainKey, id);
														}
													}

													if (entity != null)
													{
														dict[entity.DomainKey] = entity.Id;
													}
												}
											}

											// The cached instance is kept and given the new entity
											// through OverwriteFrom, so the collection and the
											// dictionary entry need no replacement.
											oldListObject.OverwriteFrom(entity);
										}
									}
									break;
								// Only cached objects move. The folder id changes only for
								// IHasFolderId objects when the notification carries one.
								case EntityAction.MovedToFolder:
									if (oldListObject == null)
										break;

									if (oldListObject is IHasFolderId folderId)
									{
										if (notification.FolderId.HasValue)
										{
											folderId.FolderId = notification.FolderId.Value;
										}
									}
									oldListObject.ModifiedBy = entity!.ModifiedBy;
									oldListObject.ModifiedOn = entity!.ModifiedOn;
									oldListObject.Permission = entity.Permission;
									// Losing all permissions either converts the object in place
									// or evicts it with the same domain key rule as Remove.
									if (oldListObject.Permission == EntityPermission.None)
									{
										if (oldListObject is IPermissionNoneAllowed)
										{
											oldListObject.ConvertToObjectWithoutPermissions();
										}
										else
										{
											existingList.Remove(oldListObject);
											if (_sharedState.DictionaryCache[listObjectType].TryRemove(oldListObject.Id, out IListObject? removedListObject))
											{
												if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
												{
													if (_sharedState.DictionaryCacheIdByDomainKey[listObjectType].TryRemove(removedListObject.DomainKey, out int id))
													{
														if (id != removedListObject.Id)
														{
															_sharedState.DictionaryCacheIdByDomainKey[listObjectType].TryAdd(removedListObject.DomainKey, id);
														}
													}
												}
											}
										}
									}
									break;
								// Unknown actions abort the rest of the batch through the
								// exception.
								default:
									throw new NorrorelException(NorrorelExceptionCode.Internal, $"Unknown EntityNotification action : '{notification.DisplayValue}'");
							}
						}
					}

					if (CustomUpdateForNotification != null) await CustomUpdateForNotification(domainType, notifications.ToList(), existingList);
				}
			}
			finally
			{
				_notificationLock.Release();
			}
		}

		/// <summary>
		/// Fetches the full settings list keyed by Key; ToDictionary throws on duplicate keys.
		/// Counts must match, and each cached setting is then overwritten from the server setting
		/// with the same Key; a cached key the server lacks makes the indexer throw.
		/// </summary>
		private async Task UpdateAplicationSettings(Type type)
		{
			var newSettings = await _apiListFetcher(type, null);
			var dicByKey = newSettings?.ToDictionary(x => ((IApplicationSetting)x).Key, x => x);
			if (dicByKey == null)
			{
				throw new NorrorelException(NorrorelExceptionCode.Internal, "Could not fetch new ApplicationSettings after a change to the settings was detected");
			}

			if (_sharedState.DictionaryCache[type].Count != dicByKey.Count)
			{
				throw new NorrorelException(NorrorelExceptionCode.Internal, "Detected a mismatch in the number of clientside ApplicationSettings, and the serverside application settings");
			}

			foreach (var dicItem in _sharedState.DictionaryCache[type].Values)
			{
				dicItem.OverwriteFrom(dicByKey[((IApplicationSetting)dicItem).Key]);
			}
		}

		/// <summary>
		/// Under the type's semaphore, an empty collection is created and stored if none exists, so
		/// the type counts as cached afterwards. Its contents are then replaced, the id dictionary
		/// is rebuilt from the secured list, and the domain key index is rebuilt only if it already
		/// existed, with the same first-of-group rule.
		/// </summary>
		private async Task ReplaceList(Type listObjectType)
		{
			SemaphoreSlim semaphore = this.GetSemaphore(listObjectType);
			await semaphore.WaitAsync();
			try
			{
				INorrorelObservableCollection? existingList = _sharedState.ObservableCache.GetValueForKey(listObjectType) as INorrorelObservableCollection;
				if (existingList == null)
				{
					Type genericObservableCollectionType = typeof(NorrorelObservableCollection<>).MakeGenericType(listObjectType);
					existingList = (INorrorelObservableCollection)Activator.CreateInstance(genericObservableCollectionType)!;
					_sharedState.ObservableCache[listObjectType] = (IEnumerable<IListObject>)existingList;
				}

				IEnumerable<IListObject>? newList = await _apiListFetcher(listObjectType, null);
				IEnumerable<IListObject>? securedList = _secureListObjects(listObjectType, newList);

				existingList.ReplaceAll(securedList);
				_sharedState.DictionaryCache[listObjectType] = securedList.ToConcurrentDictionary(x => x.Id, x => x);
				if (_sharedState.DictionaryCacheIdByDomainKey.ContainsKey(listObjectType))
				{
					_sharedState.DictionaryCacheIdByDomainKey[listObjectType] = _sharedState.DictionaryCache[listObjectType]
																				.Values.GroupBy(p => p.DomainKey, StringComparer.OrdinalIgnoreCase)
																				.ToConcurrentDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
				}
			}
			finally
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// One semaphore per type, created on demand with an initial count of 1, held in the shared
		/// state and never removed.
		/// </summary>
		private SemaphoreSlim GetSemaphore(Type domaintype) => _sharedState.Semaphores.GetOrAdd(domaintype, _ => new SemaphoreSlim(1));
		/// <summary>
		/// Interns CreatedBy and ModifiedBy so that equal names share one string instance from the
		/// shared dictionary. A null name is stored back as the empty string.
		/// </summary>
		private void SingularizeUsernameInstances(IEnumerable<IListObject>? listObjects)
		{
			if (listObjects == null) return;
			foreach (IListObject listObject in listObjects)
			{
				string createdBy = listObject.CreatedBy ?? string.Empty;
				string modifiedBy = listObject.ModifiedBy ?? string.Empty;

				if (!_sharedState.CreatedByModifiedByUsernames.ContainsKey(createdBy))
				{
					_sharedState.CreatedByModifiedByUsernames[createdBy] = createdBy;
				}
				if (!_sharedState.CreatedByModifiedByUsernames.ContainsKey(modifiedBy))
				{
					_sharedState.CreatedByModifiedByUsernames[modifiedBy] = modifiedBy;
				}

				listObject.CreatedBy = null;
				listObject.ModifiedBy = null;
				listObject.CreatedBy = _sharedState.CreatedByModifiedByUsernames[createdBy];
				listObject.ModifiedBy = _sharedState.CreatedByModifiedByUsernames[modifiedBy];
			}

		}
	}
}
