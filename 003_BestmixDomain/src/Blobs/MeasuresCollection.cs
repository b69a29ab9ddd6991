/*
 * Collection of measure values; the second constructor hands the initial items to the base
 * collection.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class MeasuresCollection : BlobValueCollection<MeasureValue>
    {
        public MeasuresCollection()
        {
        }

        public MeasuresCollection(IEnumerable<MeasureValue> measureValues) : base(measureValues)
        {
        }
    }
}
