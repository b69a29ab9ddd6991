/*
 * A typed collection of CAS rows; the second constructor passes its starting rows to the base
 * collection.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class GhsCasValueCollection : BlobValueCollection<GhsCasValue>
    {
        public GhsCasValueCollection()
        {
        }

        public GhsCasValueCollection(IEnumerable<GhsCasValue> values) : base(values)
        {
        }
    }
}
