/*
 * Lets an observable collection of overwritable objects take on another collection's contents item
 * by item, with items matched by key. The generic base first checks whether anything differs at
 * all. If something does, it overwrites matching items in place, inserts missing ones, reorders to
 * the source's order and, by default, removes items the source lacks. Subclasses supply the key
 * and the key index. The string-keyed subclass keys items by their normalized DomainKey, keeps a
 * lazily built ObservableCollectionMap as the index, and adds lookup and removal by domain key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Core
{
    public class OverwritableCollection<T> : OverwritableCollection<string, T>, IOverwritableCollection<T>
        where T : OverwritableObject, IHasDomainKey, new()
    {
        protected readonly ObservableCollectionMap<string, T> DomainKeyMap;

        public OverwritableCollection()
        {
            this.DomainKeyMap = new ObservableCollectionMap<string, T>(GetKey, this);
        }

        public OverwritableCollection(IEnumerable<T> items) : base(items)
        {
            // The map reads items through this collection and is built on the first lookup. Items
            // passed to this constructor are therefore indexed even though the map is created
            // after base(items) fills the collection.
            this.DomainKeyMap = new ObservableCollectionMap<string, T>(GetKey, this);
        }

        /// <summary>
        /// A key without the prefix (compared case-insensitively) gets Constants.DOMAINKEYPREFIX
        /// prepended before NormalizeDomainKey, so callers may pass either form. A null key becomes
        /// the prefix alone.
        /// </summary>
        public virtual T? GetByDomainKey(string? domainKey)
        {
            domainKey = !(domainKey?.StartsWith(Constants.DOMAINKEYPREFIX, StringComparison.InvariantCultureIgnoreCase) == true) 
                ? (Constants.DOMAINKEYPREFIX + domainKey)?.NormalizeDomainKey() 
                : domainKey?.NormalizeDomainKey();
            return DomainKeyMap.GetValue(domainKey);
        }

        public bool TryGetByDomainKey(string? domainKey, out T value)
        {
            value = GetByDomainKey(domainKey)!;
            return value != null;
        }

        public void ClearDomainKeyMap()
        {
            this.DomainKeyMap.Clear();
        }

        public void RemoveByDomainKey(string domainKey)
        {
            this.Remove(GetByDomainKey(domainKey));
        }

        public void RemoveByDomainKey(IEnumerable<string> domainKeylist)
        {
            this.RemoveRange(domainKeylist.Select(GetByDomainKey).ToList());
        }

        public new IOverwritableCollection<T> OverwriteFrom(IOverwritableCollection<T> other, bool protectFields = false)
        {
            return (IOverwritableCollection<T>) base.OverwriteFrom(other, protectFields);
        }

        /// <summary>
        /// As OverwriteFrom, but with removeAdditionalItems false the items this collection has and
        /// <paramref name="other"/> lacks are kept.
        /// </summary>
        public IOverwritableCollection<T> OverwriteFrom(IOverwritableCollection<T> other, bool removeAdditionalItems, bool protectFields = false)
        {
            // other must actually be an OverwritableCollection<string, T>; otherwise the cast
            // throws InvalidCastException.
            return (IOverwritableCollection<T>) base.OverwriteFrom((OverwritableCollection<string, T>) other, protectFields, removeAdditionalItems);
        }

        public new IOverwritableCollection<T> OverwriteTo(IOverwritableCollection<T> other, bool protectFields)
        {
            return (IOverwritableCollection<T>) base.OverwriteTo(other, protectFields);
        }




        /// <summary>
        /// All items without a DomainKey map to the empty string, so two such items in one
        /// collection make the index build fail.
        /// </summary>
        protected override string GetKey(T value) => value.DomainKey?.NormalizeDomainKey() ?? "";

        protected override ObservableCollectionMap<string, T> GetObservableCollectionMap()
        {
            return DomainKeyMap;
        }

        public int GetNumberOfElements()
        {
            return Count;
        }
    }

    public abstract class OverwritableCollection<TKey, T> : NorrorelObservableCollection<T>
        where T : OverwritableObject, new()
    {
        protected abstract TKey GetKey(T value);
        protected abstract ObservableCollectionMap<TKey, T> GetObservableCollectionMap();
        

        public OverwritableCollection() : base()
        {
        }

        public OverwritableCollection(IEnumerable<T> items) : base(items)
        {
        }

        private void EnsureCompatibleTypes(object newObject)
        {
            // Passes when both runtime types match, or when GetGenericTypeArgumentFor reports the
            // same IEnumerable<> element type for both. A different collection class holding the
            // same item type is therefore accepted.
            if (newObject.GetType() != this.GetType() && this.GetType().GetGenericTypeArgumentFor(typeof(IEnumerable<>)) != newObject.GetType().GetGenericTypeArgumentFor(typeof(IEnumerable<>)))
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                    "Can only Overwrite with same (or collection of same) object type !");
            }
        }

        public bool NeedsOverwriting(object newObject)
        {
            EnsureCompatibleTypes(newObject);
            return NeedsOverwriting((OverwritableCollection<TKey, T>) newObject);
        }

        public object OverwriteFrom(object newObject, bool protectFields = false)
        {
            EnsureCompatibleTypes(newObject);
            return OverwriteFrom((OverwritableCollection<TKey, T>) newObject, protectFields);
        }

        public object OverwriteTo(object newObject, bool protectFields)
        {
            EnsureCompatibleTypes(newObject);
            return OverwriteTo((OverwritableCollection<TKey, T>) newObject, protectFields);
        }

        /// <summary>
        /// Returns true at the first difference found, checking in this order: a null source or a
        /// different count, a key of this collection missing from the other, a key of the other
        /// missing here, then item-level NeedsOverwriting for each shared key. Returns false only
        /// when every check passes.
        /// </summary>
        protected bool NeedsOverwriting(OverwritableCollection<TKey, T>? newObject)
        {
            if (newObject is null || newObject.Count() != this.Count) return true;

            var otherDomainKeyMap = GetObservableCollectionMap();
            var newDomainKeyMap = newObject.GetObservableCollectionMap();


            // Check if domain key collections are the same
            foreach (var value in this.ToList())
            {
                if (!newDomainKeyMap.ContainsKey(GetKey(value)))
                {
                    return true;
                }
            }

            foreach (var value in newObject.ToList())
            {
                if (!otherDomainKeyMap.ContainsKey(GetKey(value)))
                {
                    return true;
                }
            }

            foreach (var value in newObject.ToList())
            {
                var key = GetKey(value);
                if (otherDomainKeyMap.ContainsKey(key) &&
                    otherDomainKeyMap.GetValue(key).NeedsOverwriting(newDomainKeyMap.GetValue(key)))
                {
                    return true;
                }
            }

            return false;
        }

        protected OverwritableCollection<TKey, T> OverwriteFrom(OverwritableCollection<TKey, T>? other, bool protectFields, bool removeAdditionalItems = true)
        {
            // An unchanged source returns early, leaving the items and notifications untouched.
            if (!NeedsOverwriting(other)) return this;
            this.DisableNotification();

            var thisMap = GetObservableCollectionMap();
            var otherMap = other.GetObservableCollectionMap();
            // Walks the source in order, so that after step i the first i+1 positions match it. An
            // existing item with the same key is overwritten in place and moved to i; otherwise a
            // new T built from the source item is inserted at i. Example: this holds [A,B,C] and
            // other holds [C,A]. Step 0 overwrites C and moves it from 2 to 0, giving [C,A,B].
            // Step 1 leaves A at 1, and the removal pass drops B.
            for (int i = 0; i < other.Count(); i++)
            {
                var newItem = other[i];
                var key = GetKey(newItem);

                if (thisMap.ContainsKey(key))
                {
                    T toOverwrite = thisMap.GetValue(key)!;
                    toOverwrite.OverwriteFrom(newItem, protectFields);
                    var currentIndex = IndexOf(toOverwrite);
                    Move(currentIndex, i);
                }
                else
                    Insert(i, new T().OverwriteFrom(newItem, protectFields) as T);
            }

            // Iterates a ToList snapshot because Remove changes the collection. With
            // removeAdditionalItems false, the empty collection skips the pass.
            foreach (var itemInThisMap in removeAdditionalItems ? this.ToList() : [])
            {
                var key = GetKey(itemInThisMap);

                if (!otherMap.ContainsKey(key))
                {
                    this.Remove(thisMap.GetValue(key));
                }
            }

           this.EnableNotification(true);
            return this;
        }

        /// <summary>
        /// Changes the other collection, not this one, and returns it.
        /// </summary>
        protected OverwritableCollection<TKey, T> OverwriteTo(OverwritableCollection<TKey, T> other, bool protectFields)
        {
            return other.OverwriteFrom(this, protectFields);
        }


    }
}
