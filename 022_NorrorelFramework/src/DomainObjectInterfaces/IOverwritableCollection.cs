/*
 * Declares overwritable lists keyed by domain key. The non-generic form counts its elements and
 * removes items by one domain key or by a list of them. The generic form adds lookup by domain key
 * and typed overwriting from or to another collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IOverwritableCollection : IOverwritable, IList, IHasNumberOfElements
  {
    void RemoveByDomainKey(String domainKey);
    void RemoveByDomainKey(IEnumerable<string> domainKeylist);
  }

  /// <summary>
  /// T must derive from OverwritableObject, carry a domain key, and have a parameterless
  /// constructor.
  /// </summary>
  public interface IOverwritableCollection<T> : IOverwritableCollection, IList<T> where T : OverwritableObject, IHasDomainKey, new()
  {
    T GetByDomainKey(String domainKey); 
    IOverwritableCollection<T> OverwriteFrom(IOverwritableCollection<T> other, Boolean protectFields);
    IOverwritableCollection<T> OverwriteTo(IOverwritableCollection<T> other, Boolean protectFields);
  }
}
