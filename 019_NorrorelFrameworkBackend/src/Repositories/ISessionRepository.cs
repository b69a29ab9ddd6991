/*
 * Extends the key-value store with a delete call that takes a DateTime cutoff named fromBefore.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.KeyValueStore;

namespace Norrorel.Framework.Backend.Repositories;

public interface ISessionRepository : IKeyValueStore
{
	Task DeleteOldRecords(DateTime fromBefore);
}
