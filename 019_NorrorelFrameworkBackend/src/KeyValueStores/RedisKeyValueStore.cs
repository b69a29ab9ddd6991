/*
 * Implements IKeyValueStore over Redis through StackExchange.Redis. All instances share one static
 * connection, and each call gets a database handle from it. Every command runs through Track,
 * which opens a Redis dependency with NorrorelTracker, marks it failed when the call throws, and
 * rethrows. Writes set a 12-hour expiry, so entries disappear on their own unless they are written
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.KeyValueStore;
using Norrorel.Framework.Tracking;
using JetBrains.Annotations;
using StackExchange.Redis;

namespace Norrorel.Framework.Backend.KeyValueStores;

public class RedisKeyValueStore : IKeyValueStore
{
	private const int NumberOfHoursToKeepAlive = 12;
	private const string ExistsCommand = "EXISTS";
	private const string GetCommand = "GET";
	private const string KeysCommand = "KEYS";
	private const string SetCommand = "SET";
	private const string DeleteCommand = "DEL";
	private const string SuccessProperty = "Success";
	private const string FalseValue = "false";

	/// <summary>
	/// Static, so only the first constructed instance's connection string is used; later
	/// constructors see a non-null connection and ignore theirs.
	/// </summary>
	private static ConnectionMultiplexer _redisConnection;

	public RedisKeyValueStore([NotNull] string connectionstring)
	{
		if (_redisConnection == null)
		{
			_redisConnection = ConnectionMultiplexer.Connect(connectionstring);
		}
	}

	public async Task<bool> Exists(string key)
	{
		return await Track(ExistsCommand, () => _redisConnection.GetDatabase().KeyExistsAsync(key));
	}

	public async Task<string> Get(string key)
	{
		// A missing key comes back as RedisValue.Null, and converting that to string gives null.
		var value = await Track(GetCommand, () => _redisConnection.GetDatabase().StringGetAsync(key));
		return value;
	}

	/// <summary>
	/// No defensive coding ; if this method cannot retrieve exactly the correct number of working copy objects, exceptions are thrown
	/// </summary>
	public async Task<IEnumerable<string>> Get(IEnumerable<string> keys)
	{
		var rediskeys = keys.Select(x => (RedisKey)x).ToArray();

		var db = _redisConnection.GetDatabase();
		var result = new List<string>();
		// Each fetched value is appended in completion order, so the result's order is not tied to
		// the order of keys.
		await rediskeys.ForEachAsync(async (wcId) =>
		{
			var value = await Track(GetCommand, () => db.StringGetAsync(wcId));
			// One missing key fails the whole call; no partial list is returned.
			if (value == RedisValue.Null)
			{
				throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Empty key detected !");
			}

			// The shared list is locked so that appends from the per-key delegates cannot
			// interleave.
			lock (result)
			{
				result.Add(value);
			}
		});

		return result;
	}

	public async Task<IList<string>> GetAllKeys()
	{
		// Lists keys from the first endpoint's server only; keys held on other endpoints are not
		// included.
		return await Track(KeysCommand, () => Task.FromResult((IList<string>)_redisConnection.GetServer(_redisConnection.GetEndPoints().First()).Keys().Select(x => (string)x).ToList()));
	}

	public async Task Insert(string key, string value)
	{
		// Insert and Update send the same SET, so Insert overwrites an existing key, and either
		// one restarts the 12-hour expiry.
		await Track(SetCommand, () => _redisConnection.GetDatabase().StringSetAsync(key, value, TimeSpan.FromHours(NumberOfHoursToKeepAlive)));
	}

	public async Task Update(string key, string value)
	{
		await Track(SetCommand, () => _redisConnection.GetDatabase().StringSetAsync(key, value, TimeSpan.FromHours(NumberOfHoursToKeepAlive)));
	}

	public async Task Delete(string key)
	{
		await Track(DeleteCommand, () => _redisConnection.GetDatabase().KeyDeleteAsync(key));
	}

	public async Task DeleteAll()
	{
		// Collects every key first, then removes them all with one DEL that takes the whole key
		// array.
		var keys = await GetAllKeys();
		var rediskeys = keys.Select(x => (RedisKey)x).ToArray();

		await Track(DeleteCommand, () => _redisConnection.GetDatabase().KeyDeleteAsync(rediskeys));
	}

	private static async Task<T> Track<T>(string command, Func<Task<T>> call)
	{
		using var dependency = NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Redis, command);
		try
		{
			// The call is awaited inside the try, so asynchronous failures are also caught and
			// recorded before the rethrow.
			return await call();
		}
		catch
		{
			dependency.Properties[SuccessProperty] = FalseValue;
			throw;
		}
	}
}
