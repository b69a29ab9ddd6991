/*
 * Keeps NutrientCostConstraint entries keyed by constraint type name and nutrient id. It offers a
 * filtered copy that drops empty entries and a lookup by those two key parts.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public class NutrientCostConstraintCollection : BlobValueCollection<NutrientCostConstraint>
    {
        public NutrientCostConstraintCollection()
        {

        }

        public NutrientCostConstraintCollection(IEnumerable<NutrientCostConstraint> nutrientCostConstraints)
        {
            AddRange(nutrientCostConstraints);
        }

        public override BlobValueCollection<NutrientCostConstraint> WithoutEmpty()
        {
            // The filter reads each entry's IsNotEmptyOrDefault, which looks only at the four
            // database-backed limits.
            return new NutrientCostConstraintCollection(this.Where(nc => nc.IsNotEmptyOrDefault));
        }

        public NutrientCostConstraint Find(int nutrientId, string constraintTypeName)
        {
            // The probe constraint exists only to produce the key. Its Use value plays no part,
            // because DomainKey reads only the type name and nutrient id.
            return GetByDomainKey(new NutrientCostConstraint(nutrientId, constraintTypeName).DomainKey);
        }
    }
}
