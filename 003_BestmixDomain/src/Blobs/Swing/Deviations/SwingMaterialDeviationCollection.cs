/*
 * Holds swing material deviations keyed by material id and type name; Find builds that same key to
 * look one up, and Update merges another collection into this one by that key.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingMaterialDeviationCollection : BlobValueCollection<SwingMaterialDeviation>
    {
        public SwingMaterialDeviationCollection()
        {
        }

        public SwingMaterialDeviationCollection(IEnumerable<SwingMaterialDeviation> content)
        {
            this.AddRange(content);
        }

        public SwingMaterialDeviation Find(int materialId, string materialTypeName)
        {
            return this.GetByDomainKey(OverwritableObject.CreateDomainKey((object)materialId, (object)materialTypeName));
        }

        /// <summary>
        /// For each incoming item, a key match hands both deviations to updater, existing first,
        /// and a missing key adds the incoming object itself. Example: holding material 5 and
        /// merging materials 5 and 7 of the same type calls updater once and adds 7. Items only
        /// here stay, a null updater skips matches, and a null collection throws in foreach.
        /// </summary>
        public void Update(SwingMaterialDeviationCollection collection, System.Action<SwingDeviation, SwingDeviation> updater)
        {
            foreach (var other in collection)
            {
                SwingMaterialDeviation byDomainKey = this.Find(other.MaterialId, other.MaterialTypeName);
                if (byDomainKey == null)
                    this.Add(other);
                else
                    updater?.Invoke(byDomainKey.SwingDeviation, other.SwingDeviation);
            }
        }
    }
}
