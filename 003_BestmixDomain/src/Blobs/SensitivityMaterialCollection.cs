/*
 * Collection of SensitivityMaterial blob values whose WithoutEmpty keeps only entries that carry
 * at least one cost or price figure.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityMaterialCollection : BlobValueCollection<SensitivityMaterial>
    {
        public SensitivityMaterialCollection()
        {
        }

        public SensitivityMaterialCollection(IEnumerable<SensitivityMaterial> content) => this.AddRange(content);

        public override BlobValueCollection<SensitivityMaterial> WithoutEmpty() =>
            new SensitivityMaterialCollection(this.Where(x =>
            {
                // An entry survives if any of CostUnit, CostFrom, CostTill, LowerPrice or
                // UpperPrice is set; one with only UpperPrice = 10 is kept, one with all five null
                // is removed.
                return x.CostUnit.HasValue
                       || x.CostFrom.HasValue
                       || x.CostTill.HasValue
                       || x.LowerPrice.HasValue
                       || x.UpperPrice.HasValue;
            }));
    }
}
