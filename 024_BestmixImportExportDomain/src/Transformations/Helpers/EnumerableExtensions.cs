namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Like ToDictionary, but a key seen again is skipped: the first item for a key wins.
        /// </summary>
        public static Dictionary<TKey, TSource> ToDictionaryIgnoringDuplicates<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            var dictionary = new Dictionary<TKey, TSource>(comparer);
            foreach (var item in source)
            {
                dictionary.TryAdd(keySelector(item), item);
            }

            return dictionary;
        }
    }
}
