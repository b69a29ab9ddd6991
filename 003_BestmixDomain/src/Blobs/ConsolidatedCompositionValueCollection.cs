/*
 * Typed collection of ConsolidatedCompositionValue items; both constructors defer to
 * BlobValueCollection, one starting empty and one from given values.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class ConsolidatedCompositionValueCollection : BlobValueCollection<ConsolidatedCompositionValue>
    {

        public ConsolidatedCompositionValueCollection()
        {
        }

        public ConsolidatedCompositionValueCollection(IEnumerable<ConsolidatedCompositionValue> values) : base(values)
        {
        }
    }
}
