/*
 * Declares synchronous lookups of list objects by integer id, by string domain key, or by a set of
 * ids, each offered both generically and through a System.Type parameter.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.ApiInterfaces;

public interface IListObjectRetriever
{
    T Get<T>(int id) where T : class, IListObject;
    
    T Get<T>(string domainKey) where T : class, IListObject;
    
    List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject;
    
    IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound = true);
    
    IListObject Get(Type listObjectType, string domainKey);

    IList<IListObject> Get(Type listObjectType, IEnumerable<int> ids);

}
