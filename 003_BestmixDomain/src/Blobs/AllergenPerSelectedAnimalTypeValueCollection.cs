/*
 * Typed blob-value collection of per-animal-type allergen values, which can be filled from an
 * existing sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class AllergenPerSelectedAnimalTypeValueCollection : BlobValueCollection<AllergenPerSelectedAnimalTypeValue>
    {
        public AllergenPerSelectedAnimalTypeValueCollection() { }
        /// <summary>
        /// Adds the given items one by one through AddRange, so later changes to the source
        /// sequence do not change this collection.
        /// </summary>
        public AllergenPerSelectedAnimalTypeValueCollection(IEnumerable<AllergenPerSelectedAnimalTypeValue> content) => this.AddRange(content);
    }
}
