/*
 * Typed collection of general constraint sensitivity rows, with a filter for rows that have a cost
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityGeneralCollection:BlobValueCollection<SensitivityGeneral>
    {
        public SensitivityGeneralCollection()
        {
        }

        public SensitivityGeneralCollection(IEnumerable<SensitivityGeneral> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityGeneral> WithoutEmpty()
        {
            // Rows whose three cost values are all null are left out of the new collection.
            return new SensitivityGeneralCollection( this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null ) );
        }
    }
}
