namespace Bestmix.DataMigration
{
    internal static class ChunkListExtensions
    {
        /// <summary>
        /// Splits the items into consecutive lists of at most size items; the last list holds the rest.
        /// </summary>
        public static IEnumerable<List<T>> ChunkList<T>(this IEnumerable<T> source, int size)
        {
            return source.Chunk(size).Select(chunk => chunk.ToList());
        }
    }
}
