using Norrorel.Framework.Blobs;

using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Packaging;

using System.Collections.Generic;
using System.Linq;

using BestmixDomainTypes = Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs.Packaging
{
    /// <summary>
    /// Domain blob value collection
    /// </summary>
    public class PackagingPropertyValueCollection : BlobValueCollection<PackagingPropertyValue>
    {
        /// <summary>
        /// Initializes a new instance of the PackagingPropertyValueCollection class.
        /// </summary>
        public PackagingPropertyValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the PackagingPropertyValueCollection class.
        /// </summary>
        /// <param name="content">Content of the collection</param>
        public PackagingPropertyValueCollection(IEnumerable<PackagingPropertyValue> content)
        {
            AddRange(content);
        }

        /// <summary>
        /// Returns a new copy of the Blobvaluecollection without blank instances.
        /// </summary>
        /// <returns>BlobValueCollection.</returns>
        public override BlobValueCollection<PackagingPropertyValue> WithoutEmpty()
        {
            // An entry counts as empty only when Value is null. An entry with zero is kept. The
            // result is a new collection, and this one is left unchanged.
            return new PackagingPropertyValueCollection(this.Where(x => x.Value.HasValue));
        }
    }
}
