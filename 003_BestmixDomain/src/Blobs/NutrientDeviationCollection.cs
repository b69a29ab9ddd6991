/*
 * Keeps NutrientDeviation entries keyed by constraint type name and nutrient id. It offers a
 * filtered copy without empty entries and two lookups by those key parts.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Blobs
{
    public sealed class NutrientDeviationCollection : BlobValueCollection<NutrientDeviation>
    {
        public NutrientDeviationCollection()
        {
        }

        public NutrientDeviationCollection(IEnumerable<NutrientDeviation> nutrientDeviation)
        {
            AddRange(nutrientDeviation);
        }

        public override BlobValueCollection<NutrientDeviation> WithoutEmpty()
        {
            // Entries left at Absolute with no limits count as empty and are left out of the copy.
            return new NutrientDeviationCollection(this.Where(nc => nc.IsNotEmptyOrDefault));
        }

        public NutrientDeviation Find(int nutrientId, string constraintTypeName)
        {
            // Builds a probe deviation only to reuse its DomainKey. The probe's default deviation
            // type does not enter the key.
            return GetByDomainKey(new NutrientDeviation(nutrientId, constraintTypeName).DomainKey);
        }

        public bool Contains(int nutrientId, string constraintTypeName)
        {
            // Builds the key directly from the same two parts, in the same order as
            // NutrientDeviation.DomainKey, so it matches the key that Find looks up.
            return DomainKeyMap.ContainsKey(OverwritableObject.CreateDomainKey(constraintTypeName, nutrientId));
        }
    }
}
