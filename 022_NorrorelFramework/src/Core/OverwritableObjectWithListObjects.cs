/*
 * Gives derived objects helpers that resolve list objects by id, by a list of ids or by domain
 * key, all through one retriever. The retriever is the async-local override when one is set,
 * otherwise the current application's list-object cache. An override set in an async flow applies
 * only to code running in that flow.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using System.Collections.Generic;
using System.Threading;
using System;

namespace Norrorel.Framework.Core;

public abstract class OverwritableObjectWithListObjects : OverwritableObject
{
    public static AsyncLocal<IListObjectRetriever> GetListObjectRetrieverOverride { get; } = new();

    protected T? GetListObject<T>(int? id, bool createBlockBySecurityIfNotFound = true) where T : class, IListObject
    {
        // A null id returns null without calling the retriever.
        return id == null
            ? null
            : GetListObjectRetriever().Get(typeof(T), id.Value, createBlockBySecurityIfNotFound) as T;
    }

    protected T? GetListObjectByDomainKey<T>(string? domainKey) where T : class, IListObject
    {
        // A null or empty domain key returns null without a lookup.
        return domainKey.IsNotNullOrEmpty()
            ? GetListObjectRetriever().Get(typeof(T), domainKey) as T
            : null;
    }   
    protected List<T>? GetListObjects<T>(IEnumerable<int> ids) where T : class, IListObject
    {
        var retrieverResult = GetListObjectRetriever().Get<T>(ids);
        return retrieverResult?.ToList();
    }

    protected IListObject? GetListObject(NorrorelDomainType? domainType, int? id)
    {
        // A null domain type passes a null type on, which returns null.
        return GetListObject(domainType?.ListObjectType,id);
    }        
    protected IListObject? GetListObject(Type? listObjectType, int? id)
    {
        // Both an id and a type are needed, otherwise the result is null. This path always passes
        // true for the block-by-security flag.
        if (id.HasValue && listObjectType!=null)
        {
            var retrieverResult = GetListObjectRetriever().Get(listObjectType, id.Value, true);
            return retrieverResult;
        }
        return null;
    }
    protected List<IListObject>? GetListObjects(Type? listObjectType, IEnumerable<int> ids) 
    {
        var retrieverResult = GetListObjectRetriever().Get(listObjectType, ids);
        return retrieverResult?.ToList();
    }

    private IListObjectRetriever GetListObjectRetriever()
    {
        if (GetListObjectRetrieverOverride.Value != null)
        {
            return GetListObjectRetrieverOverride.Value;
        }
        return NorrorelApplication.CurrentApplication.GetListObjectCache();
    }

}
