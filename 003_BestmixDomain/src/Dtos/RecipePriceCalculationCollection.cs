/*
 * Blob-backed collection of recipe price values; the second constructor fills it from any sequence
 * through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos
{
    public class RecipePriceCalculationCollection : BlobValueCollection<RecipePriceCalculationValue>
    {
        public RecipePriceCalculationCollection()
        {
        }

        public RecipePriceCalculationCollection(IEnumerable<RecipePriceCalculationValue> recipePriceValues)
        {
            AddRange(recipePriceValues);
        }
    }
}
