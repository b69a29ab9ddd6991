/*
 * A collection of recognition number values whose WithoutEmpty returns a new collection of the
 * same type. It keeps only the entries whose RecognitionNumber passes IsNotNullOrWhiteSpace and
 * leaves this collection unchanged.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class RecognitionNumberCollection : BlobValueCollection<RecognitionNumberValue>
    {
        public RecognitionNumberCollection()
        { }
        public RecognitionNumberCollection(IEnumerable<RecognitionNumberValue> recognitionNumberValues) : base(recognitionNumberValues)
        {
        }
        public override BlobValueCollection<RecognitionNumberValue> WithoutEmpty()
                => new RecognitionNumberCollection(this.Where(x => x.RecognitionNumber.IsNotNullOrWhiteSpace()));


    }
}
