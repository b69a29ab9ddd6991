/*
 * Describes a cache of list objects grouped by type, layered on the retriever lookups. Each
 * operation comes in a generic form and a System.Type form. Loading can target specific ids or a
 * whole type, and objects can be added singly or in batches. Unlike the loading and adding calls,
 * Get returns its enumerable synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.ApiInterfaces;

public interface IListObjectCache : IListObjectRetriever
{
    Task CacheListObjects(System.Type type, IEnumerable<int> ids);
    
    Task CacheListObjects<T>(IEnumerable<int> ids)
        where T : class, IListObject;
    
    Task CacheListObjects(System.Type type);
    
    Task CacheListObjects<T>()
        where T: class, IListObject;

    IEnumerable<T> Get<T>() where T : class, IListObject;
    
    IEnumerable<IListObject> Get(System.Type listObjectType);

    Task AddToCache<T>(T listObject)
        where T: IListObject;

    Task AddToCache(System.Type type, IListObject listObject);
    
    Task AddToCache<T>(IEnumerable<T> listObjects)
        where T: IListObject;
    
    Task AddToCache(System.Type type, IEnumerable<IListObject> listObjects);
}
