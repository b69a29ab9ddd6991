namespace Norrorel.Framework.Extensions;

public static class CollectionExtensions
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        switch (collection)
        {
            // Sets go through UnionWith, so duplicate items are skipped rather than added twice.
            case ISet<T> set:
                set.UnionWith(items);
                return;
            case List<T> list:
                list.AddRange(items);
                return;
        }

        // Span fast path for array-backed enumerables — no enumerator allocation
        if (items.TryGetSpan(out var span))
        {
            foreach (var item in span)
                collection.Add(item);
            return;
        }

        foreach (var item in items)
            collection.Add(item);
    }

    /// <summary>
    /// The elements of an array or a list as one span; other sequences give false.
    /// </summary>
    private static bool TryGetSpan<T>(this IEnumerable<T> items, out ReadOnlySpan<T> span)
    {
        switch (items)
        {
            case T[] array:
                span = array;
                return true;
            case List<T> list:
                span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(list);
                return true;
            default:
                span = default;
                return false;
        }
    }
}
