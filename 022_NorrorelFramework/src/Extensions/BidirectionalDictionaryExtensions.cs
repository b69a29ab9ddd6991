using Norrorel.Framework.Core;

namespace Norrorel.Framework.Extensions;

public static class BidirectionalDictionaryExtensions
{
    /// <summary>
    /// Creates a frozen snapshot of the bidirectional dictionary.
    /// </summary>
    public static FrozenBidirectionalDictionary<TKey, TValue> ToFrozenBidirectionalDictionary<TKey, TValue>(
            this BidirectionalDictionary<TKey, TValue> source)
        where TKey : notnull
        where TValue : notnull
        => new(source);
}
