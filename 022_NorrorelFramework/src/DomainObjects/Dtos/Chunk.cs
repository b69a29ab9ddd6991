/*
 * Wraps a list of items with the chunk's zero-based position among a set of chunks, and exposes
 * the items as a read-only collection whose enumeration and count come straight from Items.
 * ChunkIndex is fixed at construction, while TotalChunksCount is set afterwards, so index 0 of 3
 * prints as "Chunk 1/3".
 */
using System.Collections;
using System.Collections.Generic;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class Chunk<T> : IReadOnlyCollection<T>
    {
        private readonly bool _ordered;

        public Chunk(int chunkIndex, bool ordered)
        {
            Items = new List<T>();
            ChunkIndex = chunkIndex;
            _ordered = ordered;
        }
        public List<T> Items { get; }
        private int ChunkIndex { get; }
        public int TotalChunksCount { get; set; }

        public override string ToString()
        {
            // An ordered chunk prints its first and last items as a range, so it needs at least
            // one item before ToString is called.
            if (_ordered)
            {
                return $"Chunk {ChunkIndex + 1}/{TotalChunksCount} (count: {Items.Count}, range: {Items[0]} -> {Items[(Items.Count - 1)]})";
            }
            return $"Chunk {ChunkIndex + 1}/{TotalChunksCount} (count: {Items.Count})";
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        int IReadOnlyCollection<T>.Count => Items.Count;
    }
}
