/*
 * Holds domain objects for reuse. The AddToCache overloads put one or many objects in, and the
 * async Cache overloads return one id, a set of ids, or all objects of T.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.SharedFunctions;

public interface ISharedDomainObjectCache
{
    void AddToCache<T>(T domainObject) where T : IDomainObject;
    void AddToCache<T>(IEnumerable<T> domainObjects) where T : IDomainObject;
    void AddToCache<T>(IEnumerable<T> domainObjects, bool fullList) where T : IDomainObject;
    
    /// <summary>
    /// shouldFetchLatestVersion defaults to false on every Cache overload, and T must be a class
    /// with a parameterless constructor.
    /// </summary>
    Task<T> Cache<T>(int id, bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new();
    Task<List<T>> Cache<T>(IEnumerable<int> ids, bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new();
    Task<List<T>> Cache<T>(bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new();
    bool ContainsFullList(Type type);
}
