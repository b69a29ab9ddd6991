/*
 * Declares an asynchronous store of string keys and values, with an existence check, reads of one
 * key or many, listing of all keys, insert, update, delete and delete-all. A single-key Get may
 * return null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.KeyValueStore;

public interface IKeyValueStore
{
  Task<bool> Exists(string key);
  Task<string?> Get(string key);   
  Task<IEnumerable<string>> Get(IEnumerable<string> key);  
  Task<IList<string>> GetAllKeys();
  Task Insert(string key, string value);
  
  Task Update(string key, string value);
  Task Delete(string key);
  Task DeleteAll();
}
