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
        if (items is T[] span)
        {
            foreach (var item in span)
                collection.Add(item);
            return;
        }

        foreach (var item in items)
            collection.Add(item);
    }
}
