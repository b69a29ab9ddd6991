/*
 * Holds external material deviations and merges another set into them by external constraint id:
 * unknown ids are added and known ids are handed to a caller-supplied updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingExternalMaterialDeviationCollection : BlobValueCollection<SwingExternalMaterialDeviation>
    {
        public SwingExternalMaterialDeviationCollection()
        {
        }

        public SwingExternalMaterialDeviationCollection(IEnumerable<SwingExternalMaterialDeviation> content)
        {
            AddRange(content);
        }
        
        public SwingExternalMaterialDeviation Find(int externalConstraintId)
        {
            // The key is built from the id with OverwritableObject.CreateDomainKey, so an element
            // is found only when this key matches that element's DomainKey.
            return this.GetByDomainKey(OverwritableObject.CreateDomainKey(externalConstraintId));
        }

        /// <summary>
        /// Method to copy all values from a given collection to this collection
        /// </summary>
        /// <param name="collection">
        /// The values that need to be copied to this collection. 
        /// </param>
        public void Update(SwingExternalMaterialDeviationCollection collection, Action<SwingDeviation, SwingDeviation> updater)
        {
            foreach (var mat in collection)
            {
                // Example: with ids 1 and 2 here and ids 2 and 3 incoming, 3 is added, 2 goes to
                // the updater, and 1 stays untouched, since nothing is removed.
                var existingValue = Find(mat.ExternalConstraintId);
                if (existingValue == null)
                {
                    Add(mat);
                    continue;
                }

                // The updater receives the existing deviation first and the incoming one second;
                // when it is null, matching entries keep their values.
                updater?.Invoke(existingValue.SwingDeviation, mat.SwingDeviation);
            }
        }

    }
}
