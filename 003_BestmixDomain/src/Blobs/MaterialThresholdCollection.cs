/*
 * Holds material thresholds and adds filtering of entries without a value and lookup by material
 * and concentrate flag.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public class MaterialThresholdCollection : BlobValueCollection<MaterialThreshold>
    {
        public MaterialThresholdCollection()
        {
        }

        public MaterialThresholdCollection(IEnumerable<MaterialThreshold> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<MaterialThreshold> WithoutEmpty()
        {
            // Builds a new collection over the same entries whose Threshold is not null; this
            // collection is left unchanged.
            return new MaterialThresholdCollection(this.Where(x => x.HasValue));
        }

        public MaterialThreshold Find(NorrorelTypedId materialTypedId, bool isConcentrate)
        {
            // A throwaway instance supplies the key, so the lookup uses exactly the key format of
            // the stored entries.
            var materialThreshold = new MaterialThreshold(materialTypedId, isConcentrate);
            return GetByDomainKey(materialThreshold.DomainKey);
        }
    }
}
