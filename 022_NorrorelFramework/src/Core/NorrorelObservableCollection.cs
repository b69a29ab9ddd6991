/*
 * An ObservableCollection with bulk operations. Each bulk method sets _suppressNotification,
 * changes the items, then clears the flag and raises one Reset in place of an event per item. Only
 * CollectionChanged is suppressed: the PropertyChanged events that Add, Insert, Remove and
 * ClearItems raise still fire. UpdateEntireCollection and UpdatePartialCollection merge source
 * items into existing items by key, through a key-to-item map built by ItemsToDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Core
{
    public class NorrorelObservableCollection<T> : ObservableCollection<T>, INorrorelObservableCollection, IList, IHasNumberOfElements
    {
        public NorrorelObservableCollection() { }

        public NorrorelObservableCollection(List<T> items)
            : base(items) { }

        public NorrorelObservableCollection(IEnumerable<T> items)
            : base(items) { }

        /// <summary>
        /// Must be paired with EnableNotification. Until then, every CollectionChanged event is
        /// dropped, including events the collection raises itself.
        /// </summary>
        public void DisableNotification()
        {
            _suppressNotification = true;
        }

        /// <summary>
        /// Passing false turns events back on without telling subscribers about changes made while
        /// they were off.
        /// </summary>
        public void EnableNotification(bool forceCollectionChangedNotification)
        {
            _suppressNotification = false;

            if (forceCollectionChangedNotification)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// The flag stays set while the base raises the event, so changes that handlers make to
        /// this collection raise no events of their own.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                _suppressNotification = true;
                base.OnCollectionChanged(e);
                _suppressNotification = false;
            }
        }

        /// <summary>
        /// Each element is cast to T, so an element of another type throws InvalidCastException
        /// partway through the loop.
        /// </summary>
        public void ReplaceAll(IEnumerable newItems)
        {
            DisableNotification();
            // ClearItems and Add still run the base collection logic. Only their CollectionChanged
            // events are swallowed.
            ClearItems();

            if (newItems != null)
            {
                foreach (var newItem in newItems)
                {
                    Add((T)newItem);
                }
            }

            EnableNotification(true);
        }

        public void ReplaceAll(IEnumerable<T> newItems)
        {
            DisableNotification();
            ClearItems();

            if (newItems != null)
            {
                // Writes into the inner list instead of going through Add, so no InsertItem call
                // happens for each item.
                Items.AddRange(newItems);
            }

            EnableNotification(true);
        }

        /// <summary>
        /// A null sequence is a no-op. Without startIndex the items are appended. With startIndex
        /// they are inserted at that position, and a single Reset follows.
        /// </summary>
        public void AddRange(IEnumerable<T> itemsToAdd, int? startIndex = null)
        {
            if (itemsToAdd == null)
            {
                return;
            }

            if (Items.IsReadOnly)
            {
                throw new NotSupportedException("Collection is read-only.");
            }

            if (startIndex != null)
            {
                // When the inner list is a List<T>, InsertRange checks the index itself and throws
                // ArgumentOutOfRangeException for a bad one.
                if (Items is List<T> list)
                {
                    DisableNotification();
                    list.InsertRange(startIndex.Value, itemsToAdd);
                }
                else
                {
                    // The uint cast also catches negative indexes in one comparison. For example,
                    // -1 becomes 4294967295, which is greater than any Count, so it throws. An
                    // index equal to Count is allowed and means appending.
                    if ((uint)startIndex.Value > (uint)Items.Count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(startIndex));
                    }

                    DisableNotification();

                    int i = 0;
                    foreach (T item in itemsToAdd)
                    {
                        Items.Insert(i++, item);
                    }
                }
            }
            else
            {
                DisableNotification();
                Items.AddRange(itemsToAdd);
            }

            EnableNotification(true);
        }

        /// <summary>
        /// The non-generic form goes through Add or Insert for each item. The counter moves forward
        /// so the items keep their order: with startindex 2 and items a, b, a goes in at 2 and b at
        /// 3.
        /// </summary>
        public void AddRange(IEnumerable itemsToAdd, int? startindex = null)
        {
            if (itemsToAdd == null)
            {
                return;
            }

            var counter = startindex ?? 0;

            DisableNotification();

            foreach (var item in itemsToAdd)
            {
                if (startindex == null)
                {
                    Add((T)item);
                }
                else
                {
                    Insert(counter++, (T)item);
                }
            }

            EnableNotification(true);
        }

        public void RemoveAll()
        {
            DisableNotification();
            ClearItems();
            EnableNotification(true);
        }

        /// <summary>
        /// Matches are collected into a list before anything is removed, because removing from
        /// Items while the Where is still enumerating it would throw. Each Remove takes out the
        /// first equal element. The removed items are returned.
        /// </summary>
        public List<T> RemoveAll(Predicate<T> match)
        {
            DisableNotification();

            var removedItems = Items.Where(item => match(item)).ToList();
            removedItems.ForEach(item => Items.Remove(item));

            EnableNotification(true);

            return removedItems;
        }

        /// <summary>
        /// Items not in the collection are skipped by Remove, and each element is cast to T.
        /// </summary>
        public void RemoveRange(IEnumerable itemsToRemove)
        {
            if (itemsToRemove == null)
            {
                return;
            }

            DisableNotification();

            foreach (var item in itemsToRemove)
            {
                Remove((T)item);
            }

            EnableNotification(true);
        }

        public void RemoveRange(IEnumerable<T> itemsToRemove)
        {
            if (itemsToRemove == null)
            {
                return;
            }

            DisableNotification();

            foreach (var item in itemsToRemove)
            {
                Remove(item);
            }

            EnableNotification(true);
        }

        /// <summary>
        /// Rebuilds the collection in source order. Existing items whose key is in the source are
        /// updated in place and reused. New keys get items from itemAdder. Existing items whose key
        /// is missing from the source are dropped. One Reset is raised at the end. For example,
        /// with existing keys 1, 2, 3 and source keys 3, 4, item 3 is updated, 4 is created, and
        /// the result is [3, 4]. Duplicate keys among the existing items throw before anything
        /// changes.
        /// </summary>
        public void UpdateEntireCollection<TSourceItem, TKey>(IReadOnlyCollection<TSourceItem> sourceItems, Func<TSourceItem, TKey> sourceKeySelector, Func<T, TKey> keySelector, Func<TSourceItem, T> itemAdder, Action<TSourceItem, T> itemUpdater)
        {
            var thisItemsDictionary = ItemsToDictionary(keySelector);

            var result = new List<T>(sourceItems.Count);

            foreach (var sourceItem in sourceItems)
            {
                var id = sourceKeySelector(sourceItem);

                if (thisItemsDictionary.TryGetValue(id, out var existingItem))
                {
                    itemUpdater(sourceItem, existingItem);
                    result.Add(existingItem);
                }
                else
                {
                    var newItem = itemAdder(sourceItem);
                    result.Add(newItem);
                }
            }

            ReplaceAll(result);
        }

        /// <summary>
        /// Throws ArgumentException when two items share a key. The message counts that key by
        /// scanning again: a key held by three items reports "occurs 3 times".
        /// </summary>
        private Dictionary<TKey, T> ItemsToDictionary<TKey>(Func<T, TKey> keySelector)
        {
            var items = new Dictionary<TKey, T>(Count);

            foreach (var item in this)
            {
                var key = keySelector(item);

                if (!items.TryAdd(key, item))
                {
                    var occurencyCount = this.Count(x => keySelector(x).Equals(key));
                    throw new ArgumentException($"Duplicate keys detected for '{typeof(T).Name}': '{key}' occurs {occurencyCount} times. Cannot create dictionary.");
                }
            }

            return items;
        }

        /// <summary>
        /// Unlike UpdateEntireCollection, items missing from the source are kept, and new items are
        /// appended through Add. Notifications are not suppressed here, so each Add raises its own
        /// event.
        /// </summary>
        public void UpdatePartialCollection<TSourceItem, TKey>(IReadOnlyCollection<TSourceItem> sourceItems, Func<TSourceItem, TKey> sourceKeySelector, Func<T, TKey> keySelector, Func<TSourceItem, T> itemAdder, Action<TSourceItem, T> itemUpdater)
        {
            var thisItemsDictionary = ItemsToDictionary(keySelector);

            foreach (var sourceItem in sourceItems)
            {
                var id = sourceKeySelector(sourceItem);

                if (thisItemsDictionary.TryGetValue(id, out var existingItem))
                {
                    itemUpdater(sourceItem, existingItem);
                }
                else
                {
                    var newItem = itemAdder(sourceItem);
                    Add(newItem);
                }
            }
        }

        public int GetNumberOfElements()
        {
            return Count;
        }

        /// <summary>
        /// Shared by every bulk method and by OnCollectionChanged. While it is true,
        /// CollectionChanged events are dropped.
        /// </summary>
        private bool _suppressNotification;
    }
}
