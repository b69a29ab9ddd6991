/*
 * Keeps code-and-description blob values in a typed collection, and can give a filtered copy that
 * leaves out entries without a code.
 */
namespace Norrorel.Framework.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    public class BlobValueWithCodeDescCollection : BlobValueCollection<BlobValueWithCodeDesc>
    {
        public BlobValueWithCodeDescCollection()
        {

        }

        public BlobValueWithCodeDescCollection(IEnumerable<BlobValueWithCodeDesc> values)
        {
            this.AddRange(values);
        }

        public override BlobValueCollection<BlobValueWithCodeDesc> WithoutEmpty()
        {
            // Builds a new collection and drops entries whose Code is null or empty; the kept
            // items are the same objects, not copies.
            return new BlobValueWithCodeDescCollection(this.Where(x => !string.IsNullOrEmpty(x.Code)));
        }
    }
}
