/*
 * Defines a blob that is also a non-generic list indexed by string. A typed variant adds element
 * enumeration and lookup by domain key.
 */
using Norrorel.Framework.Scripting.Interfaces;
using System.Collections;
using System.Collections.Generic;

namespace Norrorel.Framework.BlobInterfaces
{
    public interface IBlobValueCollection : IBlob, IList, IIndexed<string>
    {
        IBlobValueCollection WithoutEmpty();
    }

    public interface IBlobValueCollection<T> : IBlobValueCollection, IIndexed<string, T>, IEnumerable<T>
    {
        T GetByDomainKey(string domainKey);
    }
}
