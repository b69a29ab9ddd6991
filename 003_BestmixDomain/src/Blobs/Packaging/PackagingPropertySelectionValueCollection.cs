using Norrorel.Framework.Blobs;

using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.Packaging
{
    /// <summary>
    /// Domain blob value collection
    /// </summary>
    public class PackagingPropertySelectionValueCollection : BlobValueCollection<PackagingPropertySelectionValue>
    {
        /// <summary>
        /// Initializes a new instance of the PackagingPropertySelectionValueCollection class.
        /// </summary>
        public PackagingPropertySelectionValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the PackagingPropertySelectionValueCollection class.
        /// </summary>
        /// <param name="content">Content of the collection</param>
        public PackagingPropertySelectionValueCollection(IEnumerable<PackagingPropertySelectionValue> content)
        {
            // Copies each given selection value into this collection.
            AddRange(content);
        }
    }
}
