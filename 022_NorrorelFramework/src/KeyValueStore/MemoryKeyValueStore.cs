using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Norrorel.Framework.KeyValueStore
{
    /// <summary>
    /// To test
    /// </summary>
    public class MemoryKeyValueStore : IKeyValueStore
    {
        /// <summary>
        /// Static like the dictionary it guards, so all instances exclude each other.
        /// </summary>
        private static readonly object _syncroot = new object();

        /// <summary>
        /// Static, so every instance in the process shares one store.
        /// </summary>
        private static readonly Dictionary<string, string> KeyValues = new Dictionary<string, string>();

        public async Task<bool> Exists(string key)
        {
            // Awaiting an already completed task continues synchronously, so each operation runs
            // at once on the caller's thread under the lock.
            await Task.FromResult(true);
            lock (_syncroot)
            {
                return KeyValues.ContainsKey(key);
            }
        }

        public async Task<string> Get(string key)
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                // A missing key yields null rather than an exception.
                string value = null;
                if (KeyValues.ContainsKey(key))
                {
                    value = KeyValues[key];
                }
                return value;
            }
        }

        /// <summary>
        /// Looks the keys up one at a time and returns one entry per key in input order, with null
        /// for keys that are missing. The lock is taken per key, so other writes may land between
        /// lookups.
        /// </summary>
        public async Task<IEnumerable<string>> Get(IEnumerable<string> keys)
        {
            var result = new List<string>();
            foreach (var key in keys)
            {
                result.Add(await Get(key));
            }
            return result;
        }

        public async Task<IList<string>> GetAllKeys()
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                // The keys are copied inside the lock, so the caller gets a snapshot unaffected by
                // later changes.
                return  KeyValues.Keys.ToList();
            }
        }

        public async Task Insert(string key, string value)
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                // The indexer set both adds a new key and overwrites an existing one, so Insert
                // and Update behave the same.
                KeyValues[key] = value;
            }
        }

        public async Task Update(string key, string value)
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                KeyValues[key] = value;
            }
        }

        public async Task Delete(string key)
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                // Deleting a key that is absent does nothing.
                if (KeyValues.ContainsKey(key))
                {
                    KeyValues.Remove(key);
                }
            }
        }

        public async Task DeleteAll()
        {
            await Task.FromResult(true);
            lock (_syncroot)
            {
                KeyValues.Clear();
            }
        }
    }
}
