/*
 * Collection type for ExtraNutrientInformationValue entries; it only passes to BlobValueCollection
 * through an empty and a content-taking constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ExtraNutrientInformationValueCollection : BlobValueCollection<ExtraNutrientInformationValue>
    {
        public ExtraNutrientInformationValueCollection(IEnumerable<ExtraNutrientInformationValue> content) : base(content) { }
        public ExtraNutrientInformationValueCollection() { }
    }
}
