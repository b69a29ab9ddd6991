/*
 * Holds sample selections and can be filled from plain sample ids, each given the default factor,
 * or from existing selection values.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class IngredientSampleSelectionValueCollection : BlobValueCollection<IngredientSampleSelectionValue>
    {
        public IngredientSampleSelectionValueCollection()
        {
        }

        public IngredientSampleSelectionValueCollection(IEnumerable<int> sampleIds)
        {
            // Duplicate ids are not filtered, and each id gets weighing factor 1.
            List<IngredientSampleSelectionValue> values = new List<IngredientSampleSelectionValue>();
            foreach (int sampleId in sampleIds)
            {
                IngredientSampleSelectionValue value = new IngredientSampleSelectionValue(sampleId);
                values.Add(value);
            }

            // Values are collected first and then added through a single AddRange call.
            AddRange(values);
        }

        public IngredientSampleSelectionValueCollection(IEnumerable<IngredientSampleSelectionValue> sampleSelectionValues)
        {
            // Adds the given instances as they are, without copying them.
            AddRange(sampleSelectionValues);
        }
    }
}
