/*
 * Collects MaterialInfo entries, copies out only those with some setting via WithoutEmpty, and
 * finds an entry by domain key.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

using DomainKeyHelper = Norrorel.Framework.Core.OverwritableObject;

namespace Bestmix.Domain.Blobs
{
    public class MaterialInfoCollection : BlobValueCollection<MaterialInfo>
    {
        public MaterialInfoCollection() { }

        public MaterialInfoCollection(IEnumerable<MaterialInfo> content) => AddRange(content);

        /// <summary>
        /// Builds a new collection and leaves this one unchanged.
        /// </summary>
        public override BlobValueCollection<MaterialInfo> WithoutEmpty() => new MaterialInfoCollection(this.Where(info => info.IsNotEmpty));

        /// <summary>
        /// Builds a probe MaterialInfo just to compute its key; the probe is never added. A lookup
        /// that omits isConcentrate never matches a concentrate entry.
        /// </summary>
        public MaterialInfo Find(NorrorelTypedId materialTypedId, bool isConcentrate = false)
            => ((OverwritableCollection<MaterialInfo>)this).GetByDomainKey(domainKey: new MaterialInfo(materialTypedId: materialTypedId, isConcentrate: isConcentrate).DomainKey);
    }
}
