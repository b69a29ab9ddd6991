/*
 * Declares a non-generic list that can also report its element count and take bulk add, remove,
 * remove-all and replace operations, and that raises CollectionChanged. Notification can be
 * switched off and back on, and EnableNotification takes a flag to force a CollectionChanged event
 * when it is re-enabled.
 */
using System.Collections;
using System;
using System.Collections.Specialized;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Core
{
  public interface INorrorelObservableCollection : IList, IHasNumberOfElements
  {
    void AddRange(IEnumerable itemsToAdd, Int32? startindex = null);
    void RemoveRange(IEnumerable itemsToRemove);
    void RemoveAll();
    void ReplaceAll(IEnumerable newItems);
    event NotifyCollectionChangedEventHandler CollectionChanged;
    void DisableNotification();
    void EnableNotification(Boolean forceCollectionChangedNotification);
  }
}
