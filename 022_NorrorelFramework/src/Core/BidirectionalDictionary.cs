using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.Core;

/// <summary>
/// Keeps two maps in step so lookup works both ways in O(1); each value must be unique, as it is a
/// key of the reverse map.
/// </summary>
public sealed class BidirectionalDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    internal Dictionary<TKey, TValue> Forward { get; }
    
    internal Dictionary<TValue, TKey> Reverse { get; }

    public ICollection<TKey> Keys => Forward.Keys;

    public ICollection<TValue> Values => Forward.Values;

    public int Count => Forward.Count;

    public bool IsReadOnly => false;

    public TValue this[TKey key]
    {
        get => Forward[key];
        // Overwriting a key removes its old value from the reverse map, keeping the two maps in
        // step.
        set
        {
            if (Forward.TryGetValue(key, out var oldValue))
                Reverse.Remove(oldValue);
            (Forward[key], Reverse[value]) = (value, key);
        }
    }

    // Index by value. O(1)
    public TKey this[TValue key]
    {
        get => Reverse[key];
        // Same as the key setter: the key previously mapped from this value is removed from the
        // forward map.
        set
        {
            if (Reverse.TryGetValue(key, out var oldKey))
                Forward.Remove(oldKey);
            (Reverse[key], Forward[value]) = (value, key);
        }
    }

    #region Constructor(s)

    public BidirectionalDictionary() : this(0)
    {
    }

    public BidirectionalDictionary(int capacity)
    {
        Forward = new Dictionary<TKey, TValue>(capacity);
        Reverse = new Dictionary<TValue, TKey>(capacity);
    }

    public BidirectionalDictionary(BidirectionalDictionary<TKey, TValue> other)
    {
        Forward = new Dictionary<TKey, TValue>(other.Count);
        Reverse = new Dictionary<TValue, TKey>(other.Count);
        // Add throws on a duplicate, which cannot happen here since the source maps are already
        // unique.
        foreach (var pair in other)
        {
            Forward.Add(pair.Key, pair.Value);
            Reverse.Add(pair.Value, pair.Key);
        }
    }

    #endregion
    
    #region Value Retrieval

    public TValue GetValueOrDefault(TKey key) => Forward.GetValueOrDefault(key);

    /// <summary>
    /// When TKey and TValue are the same type, calls by value resolve ambiguously with the key
    /// overloads.
    /// </summary>
    public TKey GetValueOrDefault(TValue value) => Reverse.GetValueOrDefault(value);

    #endregion
    
    #region Insertion and Removal

    // Insert or update key-value pair.
    public void Add(TKey key, TValue value)
    {
        // Uses the indexer, so Add replaces instead of throwing; a replaced value's reverse entry
        // is removed.
        if (Forward.TryGetValue(key, out var oldValue))
            Reverse.Remove(oldValue);
        Forward[key] = value;
        Reverse[value] = key;
    }

    // Delete key-value pair by key. O(1)
    public bool Remove(TKey key)
    {
        bool result = Forward.Remove(key, out var value);
        if (result)
        {
            // Removes the reverse entry only when the forward removal succeeded, keeping both maps
            // in step.
            Reverse.Remove(value);
        }
        return result;
    }

    // Delete key-value pair by value. O(1)
    public void Remove(TValue value)
    {
        if (Reverse.Remove(value, out var key))
        {
            Forward.Remove(key);
        }
    }

    #endregion

    #region Lookup

    // Get value by key. O(1)
    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => Forward.TryGetValue(key, out value);

    // Get key by value. O(1)
    public bool TryGetValue(TValue value, [MaybeNullWhen(false)] out TKey key) => Reverse.TryGetValue(value, out key);

    #endregion

    #region Key(s)/Value(s) Containment

    // O(1)
    public bool ContainsKey(TKey key) => Forward.ContainsKey(key);

    public bool ContainsKey(TValue value) => Reverse.ContainsKey(value);

    #endregion

    #region ICollection<KeyValuePair<TKey, TValue>> Implementation

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    // O(1)
    public void Clear()
    {
        Forward.Clear();
        Reverse.Clear();
    }
    
    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        if (Forward.TryGetValue(item.Key, out var value))
        {
            // Throws if the given value is null and the key exists.
            return item.Value.Equals(value);
        }

        return false;
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)Forward).CopyTo(array, arrayIndex);

    /// <summary>
    /// Removes only when both key and value match, per the ICollection contract.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

    #endregion
    
    #region IEnumerable<KeyValuePair<TKey, TValue>> Implementation

    /// <summary>
    /// Enumerates the forward map only; its order is not guaranteed.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Forward.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion
}
