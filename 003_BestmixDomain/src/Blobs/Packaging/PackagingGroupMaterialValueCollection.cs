using Norrorel.Framework.Blobs;

using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.Packaging
{
	/// <summary>
	/// Domain blob value collection
	/// </summary>
	public class PackagingGroupMaterialValueCollection : BlobValueCollection<PackagingGroupMaterialValue>
	{
        /// <summary>
        /// Initializes a new instance of the PackagingGroupMaterialValueCollection class.
        /// </summary>
        public PackagingGroupMaterialValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the PackagingGroupMaterialValueCollection class.
        /// </summary>
        /// <param name="content">Content of the collection</param>
        public PackagingGroupMaterialValueCollection(IEnumerable<PackagingGroupMaterialValue> content)
        {
            // Copies each given material value into this collection.
            AddRange(content);
        }
	}
}
