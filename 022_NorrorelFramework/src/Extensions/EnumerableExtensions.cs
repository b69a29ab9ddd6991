using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Extensions;

/// <summary>
/// Helpers on sequences used throughout the framework.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// True for null or for a sequence without items.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
        return source == null || !source.Any();
    }

    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
    {
        return !source.IsNullOrEmpty();
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Keys that differ only in case share one entry; the last item wins.
    /// </summary>
    public static CaseInsensitiveDictionary<TValue> ToCaseInsensitiveDictionary<T, TValue>(this IEnumerable<T> source, Func<T, string> keySelector, Func<T, TValue> valueSelector)
    {
        var result = new CaseInsensitiveDictionary<TValue>();
        foreach (var item in source)
        {
            result[keySelector(item)] = valueSelector(item);
        }

        return result;
    }

    /// <summary>
    /// Splits the items, in order, into those that match the predicate and the rest.
    /// </summary>
    public static (List<T> Matching, List<T> Others) Partition<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        var matching = new List<T>();
        var rest = new List<T>();
        foreach (var item in source)
        {
            (predicate(item) ? matching : rest).Add(item);
        }

        return (matching, rest);
    }

    /// <summary>
    /// One item for each key that occurs more than once.
    /// </summary>
    public static IEnumerable<T> GetDuplicates<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        return source.GroupBy(keySelector).Where(g => g.Count() > 1).Select(g => g.First());
    }

    public static IEnumerable<T> GetDuplicates<T>(this IEnumerable<T> source)
    {
        return source.GetDuplicates(x => x);
    }

    /// <summary>
    /// Same items in the same order; two nulls are equal, null and a sequence are not.
    /// </summary>
    public static bool IsEqualTo<T>(this IEnumerable<T> source, IEnumerable<T> other, IEqualityComparer<T> comparer = null)
    {
        if (source == null || other == null)
        {
            return source == null && other == null;
        }

        return source.SequenceEqual(other, comparer);
    }

    public static bool IsNotEqualTo<T>(this IEnumerable<T> source, IEnumerable<T> other, IEqualityComparer<T> comparer = null)
    {
        return !source.IsEqualTo(other, comparer);
    }

    /// <summary>
    /// True when no two items differ (also for an empty sequence).
    /// </summary>
    public static bool AreAllSame<T>(this IEnumerable<T> source)
    {
        return source.Distinct().Count() <= 1;
    }

    /// <summary>
    /// Copies the items of an untyped sequence into a new TCollection, returned as TResult; null stays null.
    /// </summary>
    public static TResult ConvertTo<TResult, TCollection, TItem>(this IEnumerable source) where TCollection : TResult, ICollection<TItem>, new()
    {
        if (source == null)
            return default;
        var result = new TCollection();
        foreach (var item in source)
            result.Add((TItem)item);
        return result;
    }

    /// <summary>
    /// Splits the items, in order, into lists of chunkSize items; the last list holds the rest. An
    /// empty sequence gives no lists, whatever the size (a size below one gives lists of one).
    /// </summary>
    public static IEnumerable<List<T>> ChunkList<T>(this IEnumerable<T> source, int chunkSize)
    {
        var result = new List<List<T>>();
        var chunk = new List<T>();
        foreach (var item in source)
        {
            chunk.Add(item);
            if (chunk.Count >= chunkSize)
            {
                result.Add(chunk);
                chunk = new List<T>();
            }
        }
        if (chunk.Count > 0)
            result.Add(chunk);
        return result;
    }

    public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source)
    {
        return new ReadOnlyCollection<T>(source.ToList());
    }

    /// <summary>
    /// Every combination of one value from source and one from each of the others, in order,
    /// joined by the separator: A,B with X,Y gives A|X, A|Y, B|X, B|Y.
    /// </summary>
    public static List<string> CartesianStringJoin(this IEnumerable<string> source, string separator, params IEnumerable<string>[] others)
    {
        var result = source.ToList();
        foreach (var other in others)
        {
            var values = other.ToList();
            result = result.SelectMany(x => values.Select(y => x + separator + y)).ToList();
        }
        return result;
    }

    /// <summary>
    /// Starts the action for every item at once and completes when all have completed.
    /// </summary>
    public static Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> action)
    {
        return Task.WhenAll(source.Select(action));
    }

    /// <summary>
    /// Like ToDictionary, a duplicate key throws.
    /// </summary>
    public static ConcurrentDictionary<TKey, T> ToConcurrentDictionary<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        return source.ToConcurrentDictionary(keySelector, x => x);
    }

    public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector, IEqualityComparer<TKey> comparer = null)
    {
        return new ConcurrentDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector, comparer), comparer);
    }
}
