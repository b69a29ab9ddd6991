/*
 * Typed blob collection of ParameterListValue items; both constructors defer to the base, the
 * second seeding it from a sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ParameterListValueCollection : BlobValueCollection<ParameterListValue>
    {
        public ParameterListValueCollection()
        {
        }

        public ParameterListValueCollection(IEnumerable<ParameterListValue> blobValues)
            : base(blobValues)
        {
        }
    }
}
