/*
 * Collection of SensitivityNutrient values; WithoutEmpty keeps entries with at least one of
 * CostUnit, CostFrom or CostTill set and drops those whose three costs are all null.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityNutrientCollection : BlobValueCollection<SensitivityNutrient>
    {
        public SensitivityNutrientCollection()
        {
        }

        public SensitivityNutrientCollection(IEnumerable<SensitivityNutrient> content) => this.AddRange(content);

        public override BlobValueCollection<SensitivityNutrient> WithoutEmpty() =>
            new SensitivityNutrientCollection(this.Where(x => x.CostUnit.HasValue || x.CostFrom.HasValue || x.CostTill.HasValue));
    }
}
