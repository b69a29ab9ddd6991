/*
 * Wraps another session manager with an in-process cache shared by every instance for the same T.
 * Reads are answered from the token dictionary when possible; otherwise they are fetched from the
 * inner manager and cached. Creations go to the inner manager first and then into the cache, and
 * deletions evict locally before deleting downstream. A second index groups cached sessions by
 * expiration time, so that TryScheduledCleanup, run at the start of each create, get and delete,
 * can drop expired groups from the front at most once every two minutes. Both collections and the
 * next cleanup time change only under CacheLock.
 */
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Backend.Managers;

public class CachedSessionManager<T> : ISessionManager<T> where T : NorrorelSessionBase, new()
{
	private static readonly object CacheLock = new object();

	/// <summary>
	/// Static, so one cache exists per closed type T and is shared by all
	/// CachedSessionManager&lt;T&gt; instances; it is keyed by SessionToken.
	/// </summary>
	private static readonly Dictionary<string, T> Cache = new Dictionary<string, T>();

	/// <summary>
	/// Secondary index ordered by ExpirationTime, with each bucket holding the cached sessions that
	/// share that exact time, so the earliest expirations sit at index 0. It must hold exactly the
	/// sessions in Cache.
	/// </summary>
	private static readonly SortedList<DateTime, HashSet<T>> SortedSessions = new SortedList<DateTime, HashSet<T>>();

	private static readonly TimeSpan ScheduledCleanupInterval = new TimeSpan(0, 2, 0);

	/// <summary>
	/// Set when the static fields for T are initialized, so the first cleanup can run two minutes
	/// later at the earliest.
	/// </summary>
	private static DateTime NextScheduledCleanupTime = NorrorelDateTime.UtcNow.Add(ScheduledCleanupInterval);

	private readonly ISessionManager<T> _innerSessionManager;

	public CachedSessionManager(ISessionManager<T> innerSessionManager)
	{
		_innerSessionManager = innerSessionManager;
	}

	public async Task CreateSession(T session)
	{
		using (new StopWatchTimer("CachedSessionManager.CreateSession for user:" + session.Username + ", tenant:" + session.Tenant, NorrorelTrackCategory.Session))
		{
			TryScheduledCleanup();
			await _innerSessionManager.CreateSession(session);
			// Cached only after the inner create completes, so a failing inner call leaves the
			// cache unchanged.
			AddToCache(session);
		}
	}

	public async Task<T> GetSession(string token)
	{
		using (new StopWatchTimer("CachedSessionManager.GetSession(" + MaskToken(token) + ")", NorrorelTrackCategory.Session))
		{
			TryScheduledCleanup();
			T cachedSession;
			lock (CacheLock)
			{
				cachedSession = Cache.GetValueForKey(token);
			}
			// A null result is a miss and falls through to the inner manager.
			if (cachedSession != null)
			{
				return cachedSession;
			}
			T session = await _innerSessionManager.GetSession(token);
			if (session != null)
			{
				// A null from the inner manager is not cached, so an unknown token is looked up
				// downstream again on every call.
				AddToCache(session);
			}
			return session;
		}
	}

	public async Task<IList<string>> GetAllTokens()
	{
		// Always delegated; the cache is not consulted.
		return await _innerSessionManager.GetAllTokens();
	}

	public async Task DeleteSession(string token)
	{
		using (new StopWatchTimer("CachedSessionManager.DeleteSession(" + MaskToken(token) + ")", NorrorelTrackCategory.Session))
		{
			TryScheduledCleanup();
			// Evicted before the inner delete, so the session is gone locally even if the inner
			// call throws.
			RemoveFromCache(token);
			await _innerSessionManager.DeleteSession(token);
		}
	}

	/// <summary>
	/// Keeps only the first four characters for log text: "abcdef12" becomes "abcd****", while
	/// null, empty or tokens of up to four characters become just "****".
	/// </summary>
	private static string MaskToken(string token)
	{
		return string.IsNullOrEmpty(token) || token.Length <= 4 ? "****" : token.Substring(0, 4) + "****";
	}

	private void AddToCache(T session)
	{
		using (new StopWatchTimer($"CachedSessionManager.AddToCache({MaskToken(session.SessionToken)}) (ExpirationTime: {session.ExpirationTime:dd-MM-yyyy, hh:mm:ss})", NorrorelTrackCategory.Session))
		{
			lock (CacheLock)
			{
				// An already cached token is left as it is, so neither the entry nor its bucket is
				// replaced and the two indexes stay consistent.
				if (Cache.ContainsKey(session.SessionToken))
				{
					return;
				}
				Cache.Add(session.SessionToken, session);
				if (SortedSessions.TryGetValue(session.ExpirationTime, out var sessions))
				{
					sessions.Add(session);
				}
				else
				{
					SortedSessions.Add(session.ExpirationTime, new HashSet<T> { session });
				}
			}
		}
	}

	private void RemoveFromCache(string sessionToken)
	{
		using (new StopWatchTimer("CachedSessionManager.RemoveFromCache(" + MaskToken(sessionToken) + ")", NorrorelTrackCategory.Session))
		{
			lock (CacheLock)
			{
				if (!Cache.TryGetValue(sessionToken, out var session))
				{
					return;
				}
				Cache.Remove(sessionToken);
				// The bucket is found through the cached session's ExpirationTime. An emptied
				// bucket is removed, so index 0 never holds an empty bucket when cleanup reads its
				// first session.
				if (SortedSessions.TryGetValue(session.ExpirationTime, out var value))
				{
					value.Remove(session);
					if (value.Count == 0)
					{
						SortedSessions.Remove(session.ExpirationTime);
					}
				}
			}
		}
	}

	private void TryScheduledCleanup()
	{
		// Unlocked fast path; the check is repeated inside the lock so that only one caller
		// performs a due cleanup.
		if (NorrorelDateTime.UtcNow < NextScheduledCleanupTime)
		{
			return;
		}
		using StopWatchTimer stopWatchTimer = new StopWatchTimer("CachedSessionManager.TryScheduledCleanup()", NorrorelTrackCategory.Session);
		lock (CacheLock)
		{
			if (NorrorelDateTime.UtcNow < NextScheduledCleanupTime)
			{
				return;
			}
			NextScheduledCleanupTime = NorrorelDateTime.UtcNow.Add(ScheduledCleanupInterval);
			// Walks buckets from the earliest expiration and stops at the first one whose first
			// session is not IsExpired; that session stands for the whole bucket, since all its
			// members share one ExpirationTime. Each expired bucket is removed and its tokens are
			// evicted from Cache.
			for (HashSet<T> firstOrDefault = SortedSessions.Values.FirstOrDefault(); firstOrDefault != null && firstOrDefault.First().IsExpired; firstOrDefault = SortedSessions.Values.FirstOrDefault())
			{
				SortedSessions.RemoveAt(0);
				foreach (T item in firstOrDefault)
				{
					Cache.Remove(item.SessionToken);
				}
				stopWatchTimer.IntermediateResult($"CachedSessionManager.TryScheduledCleanup() > {firstOrDefault.Count} sessions deleted with expirationTime {firstOrDefault.First().ExpirationTime:dd-MM-yyyy, hh:mm:ss}");
			}
			NorrorelTracker.Debug.Log(NorrorelTrackCategory.Session, $"CachedSessionManager:Status >> Next cleanup scheduled at {NextScheduledCleanupTime:dd-MM-yyyy, hh:mm:ss}");
			NorrorelTracker.Debug.Log(NorrorelTrackCategory.Session, $"CachedSessionManager:Status >> {Cache.Count} item(s) in Cache");
		}
	}
}
