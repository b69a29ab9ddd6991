/*
 * Wraps a HashSet behind ISet and raises OnNotification after Add, Remove or Clear. Derived
 * classes build the event args in CreateEventArgs, which is called at raise time, so the args show
 * the set after the change. Add and Remove raise the event only when the set really changed, while
 * Clear raises it even on an empty set. UnionWith, IntersectWith, ExceptWith and
 * SymmetricExceptWith change the set without raising anything. The query methods pass straight
 * through to the HashSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norrorel.Framework.Events;

namespace Norrorel.Framework.Core
{
    public abstract class NorrorelNotifyingHashSetBase<TItem, TEventArgs> : ISet<TItem> where TEventArgs : EventArgs
    {
        protected abstract TEventArgs CreateEventArgs();

        protected NorrorelNotifyingHashSetBase()
        {
            HashSet = new HashSet<TItem>();
        }

        protected HashSet<TItem> HashSet { get; }

        public void CopyTo(TItem[] array, int arrayIndex)
        {
            HashSet.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return HashSet.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => HashSet.Count;

        public bool IsReadOnly => false;

        public event EventHandler<TEventArgs> OnNotification;

        protected void OnCollectionChanged()
        {
            // New args are built for each raise, so handlers see the state as it is at this
            // moment.
            OnNotification?.Invoke(this, CreateEventArgs());
        }

        /// <summary>
        /// The ICollection form drops the bool result but still notifies through the public Add.
        /// </summary>
        void ICollection<TItem>.Add(TItem item)
        {
            Add(item);
        }

        bool ISet<TItem>.Add(TItem item)
        {
            return Add(item);
        }

        public bool Add(TItem item)
        {
            var result = HashSet.Add(item);

            if (result)
            {
                OnCollectionChanged();
            }

            return result;
        }

        public void Clear()
        {
            HashSet.Clear();
            // Notifies even when nothing was removed, unlike Add and Remove.
            OnCollectionChanged();
        }

        public bool Remove(TItem item)
        {
            var result = HashSet.Remove(item);

            if (result)
            {
                OnCollectionChanged();
            }

            return result;
        }

        public bool Contains(TItem item)
        {
            return HashSet.Contains(item);
        }

        public void UnionWith(IEnumerable<TItem> other)
        {
            // This method and the three set-changing methods below bypass OnCollectionChanged, so
            // subscribers are not told about changes made through them.
            HashSet.UnionWith(other);
        }

        public void IntersectWith(IEnumerable<TItem> other)
        {
            HashSet.IntersectWith(other);
        }

        public void ExceptWith(IEnumerable<TItem> other)
        {
            HashSet.ExceptWith(other);
        }

        public void SymmetricExceptWith(IEnumerable<TItem> other)
        {
            HashSet.SymmetricExceptWith(other);
        }

        public bool IsSubsetOf(IEnumerable<TItem> other)
        {
            return HashSet.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<TItem> other)
        {
            return HashSet.IsSupersetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<TItem> other)
        {
            return HashSet.IsProperSupersetOf(other);
        }

        public bool IsProperSubsetOf(IEnumerable<TItem> other)
        {
            return HashSet.IsProperSubsetOf(other);
        }

        public bool Overlaps(IEnumerable<TItem> other)
        {
            return HashSet.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<TItem> other)
        {
            return HashSet.SetEquals(other);
        }
    }

    public class NorrorelNotifyingHashSetOnIsEmptyChanged<TItem> : NorrorelNotifyingHashSetBase<TItem, CollectionIsEmptyChangedEventArgs>
    {
        protected override CollectionIsEmptyChangedEventArgs CreateEventArgs()
        {
            // The event fires on every change, not only when emptiness flips. For example, adding
            // to an empty set raises false, adding a second item raises false again, and removing
            // both items raises false and then true.
            return new CollectionIsEmptyChangedEventArgs(HashSet.Count == 0);
        }
    }
}
