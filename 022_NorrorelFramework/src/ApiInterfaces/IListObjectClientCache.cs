/*
 * Adds client-side list access on top of the shared cache: asynchronous list reads with an
 * optional forced refetch, an id lookup, invalidation per type or overall, and a full refetch,
 * plus the inherited entity-notification contract.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.ApiInterfaces;

public interface IListObjectClientCache  : IListObjectCache, IHandleEntityNotifications
{
    Task<IList<T>> GetList<T>(bool forceRefetch=false) where T : class, IListObject;
    
    Task<IEnumerable<IListObject>> GetList(System.Type listObjectType, bool forceRefetch=false);

    T Get<T>(int id, bool createBlockBySecurityIfNotFound = true)
        where T : class, IListObject;

    void InvalidateAllCache();

    void InvalidateCache(System.Type type);

    Task RefetchAllCache();
}
