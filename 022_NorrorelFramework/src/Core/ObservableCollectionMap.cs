/*
 * Keeps a lazily built key-to-item index over an ObservableCollection. The dictionary is built
 * from the whole collection on the first lookup, then patched from the collection's
 * CollectionChanged events. Clear drops the dictionary so that the next lookup rebuilds it. The
 * handler acts only once the dictionary exists, so items present before the first lookup are
 * picked up by the build.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Core
{
    public class ObservableCollectionMap<TKey, T>
    {
        readonly Func<T, TKey> _keySelector;
        readonly ObservableCollection<T> _collection;
        
        Dictionary<TKey, T> _dictionary;

        public ObservableCollectionMap(Func<T, TKey> keySelector, ObservableCollection<T> collection)
        {
            _keySelector = keySelector;
            _collection = collection;

            collection.CollectionChanged += OnCollectionChangedEvent;
        }

        public bool TryGetValue(TKey key, out T value) => GetOrCreateDictionary().TryGetValue(key, out value);
        public T GetValue(TKey key) => GetOrCreateDictionary().GetValueForKey(key);
        public bool ContainsKey(TKey key) => GetOrCreateDictionary().ContainsKey(key);

        public void Clear()
        {
            _dictionary = null;
        }

        public Dictionary<TKey, T> GetOrCreateDictionary()
        {
            return _dictionary ?? (_dictionary = CreateDictionary());
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so two items that share a key make the build
        /// fail. Any exception here is rethrown as a NorrorelException whose message lists the keys
        /// of the items that GetDuplicates returns, together with the original message.
        /// </summary>
        public Dictionary<TKey, T> CreateDictionary()
        {
            try
            {
                Dictionary<TKey, T> result = new Dictionary<TKey, T>(this._collection.Count);

                foreach (T item in _collection)
                    result.Add(_keySelector.Invoke(item), item);

                return result;
            }
            catch (Exception e)
            {
                var duplicateKeys = this._collection.GetDuplicates(x => this._keySelector.Invoke(x))
                    .Select(x => this._keySelector.Invoke(x));
                throw new NorrorelException(NorrorelExceptionCode.DomainException, $"Error creating IdMap for OverWritableCollection of type '{typeof(T).NameWithGeneric()}'. Duplicate keys : {string.Join(" - ",duplicateKeys)}. Inner exception : {e.Message} ");
            }
        }


        private void OnCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only keep dictionary updated if it has been initialized.
            if (_dictionary != null)
            {
                switch (e.Action)
                {
                    // Order changes do not affect key lookups, so Move needs no update.
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Add:
                        // Add throws if a new item's key is already in the index, just as in
                        // CreateDictionary.
                        foreach (T newItem in e.NewItems!)
                        {
                            _dictionary.Add(this._keySelector.Invoke(newItem), newItem);
                        }

                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (T oldItem in e.OldItems!)
                        {
                            _dictionary.Remove(this._keySelector.Invoke(oldItem));
                        }

                        break;
                    // Replace and Reset land here. Dropping the index makes the next lookup
                    // rebuild it from the collection.
                    default:
                        // When in doubt, reset the dictionary.
                        Clear();
                        break;
                }
            }
        }
        
        /// <summary>
        /// Writes only the index, not the collection, and overwrites an existing entry instead of
        /// throwing. The entry is lost when the index is next cleared and rebuilt.
        /// </summary>
        public void SetValue(TKey key, T value) => GetOrCreateDictionary()[key] = value;
    }

}
