/*
 * Declares creating sessions, reading one by token, listing all tokens and deleting by token. T
 * must derive from NorrorelSessionBase and have a parameterless constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Delete;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.Backend.ManagerInterfaces;

public interface ISessionManager<T> where T : NorrorelSessionBase, new()
    {
    Task CreateSession(T session);
    Task<T> GetSession(string token);
    Task<IList<string>> GetAllTokens();
    Task DeleteSession(string token);
  }
