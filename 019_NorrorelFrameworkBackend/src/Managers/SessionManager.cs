/*
 * Stores and loads sessions of type T through an IKeyValueStore, keyed by session token. On
 * creation, a session's expiration is set to now plus a time-to-live. That value is 24 hours
 * unless the SESSION_TTL_HOURS app setting parses as an integer. Reading a session unzips the
 * stored text and deserializes it back into T.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.KeyValueStore;
using Norrorel.Framework.Session;
using JetBrains.Annotations;

namespace Norrorel.Framework.Backend.Managers;

public class SessionManager<T> : ISessionManager<T> where T : NorrorelSessionBase, new()
{
	private readonly IKeyValueStore _sessionStore;
	private readonly int _timeToLiveInHours = 24;

	public SessionManager([NotNull] IKeyValueStore sessionStore)
	{
		_sessionStore = sessionStore;

		// If the setting is missing or not an integer, TryParse fails and the 24-hour default
		// stays.
		if (int.TryParse(ConfigurationAppSettings.Get("SESSION_TTL_HOURS"), out var timeToLiveFromWebconfig))
		{
			_timeToLiveInHours = timeToLiveFromWebconfig;
		}
	}

	public async Task<T> GetSession(string token)
	{
		var zipped = await _sessionStore.Get(token);

		// A missing or blank stored value returns default, which is null for the reference type T.
		if (string.IsNullOrWhiteSpace(zipped))
		{
			return default;
		}

		var session = (T)zipped.Unzip().FromJson<T>();

		return session;
	}

	public async Task DeleteSession(string token)
	{
		await _sessionStore.Delete(token);
	}

	public async Task<IList<string>> GetAllTokens()
	{
		return await _sessionStore.GetAllKeys();
	}

	public async Task CreateSession(T session)
	{
		session.ExpirationTime = NorrorelDateTime.UtcNow.AddHours(_timeToLiveInHours);
		// The expiration time is set before serialization, so it is part of the stored JSON.
		await _sessionStore.Insert(session.SessionToken, session.ToJson());
	}

	public CachedSessionManager<T> WithCaching()
	{
		// The returned caching manager wraps this instance.
		return new CachedSessionManager<T>(this);
	}
}
