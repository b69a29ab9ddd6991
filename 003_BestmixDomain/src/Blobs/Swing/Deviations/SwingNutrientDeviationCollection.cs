/*
 * Holds nutrient deviations keyed by nutrient id and merges another set into them: ids not yet
 * present are added, ids already present are passed to a caller-supplied updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingNutrientDeviationCollection : BlobValueCollection<SwingNutrientDeviation>
    {
        public SwingNutrientDeviationCollection()
        {
        }

        public SwingNutrientDeviationCollection(IEnumerable<SwingNutrientDeviation> content)
        {
            AddRange(content);
        }

        public SwingNutrientDeviation Find(int nutrientId)
        {

            // Looks up by a key built through OverwritableObject.CreateDomainKey; it finds an
            // element only when this equals that element's DomainKey.
            return this.GetByDomainKey(OverwritableObject.CreateDomainKey(nutrientId));
        }

        /// <summary>
        /// Method to copy all values from a given collection to this collection
        /// </summary>
        /// <param name="collection">
        /// The values that need to be copied to this collection. 
        /// </param>
        public void Update(SwingNutrientDeviationCollection collection, Action<SwingDeviation, SwingDeviation> updater)
        {
            foreach (var nutr in collection)
            {
                // Entries that exist here but are absent from collection are kept, so the merge
                // only adds or updates.
                var existingValue = Find(nutr.NutrientId);
                if (existingValue == null)
                {
                    Add(nutr);
                    continue;
                }

                // The existing deviation is passed first and the incoming one second; a null
                // updater leaves matching entries unchanged.
                updater?.Invoke(existingValue.SwingDeviation, nutr.SwingDeviation);
            }
        }

    }
}
