/*
 * Holds a read-only two-way map. The constructor copies the forward and reverse tables of a
 * BidirectionalDictionary into frozen dictionaries once, so later changes to the source do not
 * show here. Lookups go either way through the matching table. Keys, Values, Count and enumeration
 * all read the forward table only.
 */
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.Core;

public sealed class FrozenBidirectionalDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
{
    private readonly FrozenDictionary<TKey, TValue> _forward;
    private readonly FrozenDictionary<TValue, TKey> _reverse;


    // IReadOnlyDictionary
    public IEnumerable<TKey> Keys => _forward.Keys;
    public IEnumerable<TValue> Values => _forward.Values;
    public int Count => _forward.Count;

    public TValue this[TKey key] => _forward[key];
    /// <summary>
    /// Looks up a key by its value. Like the forward indexer, it throws KeyNotFoundException when
    /// the value is absent, whereas TryGetValue(TValue, out TKey) returns false.
    /// </summary>
    public TKey this[TValue value] => _reverse[value];

    internal FrozenBidirectionalDictionary(BidirectionalDictionary<TKey, TValue> source)
    {
        _forward = source.Forward.ToFrozenDictionary();
        _reverse = source.Reverse.ToFrozenDictionary();
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
        => _forward.TryGetValue(key, out value);

    public bool TryGetValue(TValue value, [MaybeNullWhen(false)] out TKey key)
        => _reverse.TryGetValue(value, out key);

    public bool ContainsKey(TKey key) => _forward.ContainsKey(key);
    public bool ContainsKey(TValue value) => _reverse.ContainsKey(value);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        => _forward.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
