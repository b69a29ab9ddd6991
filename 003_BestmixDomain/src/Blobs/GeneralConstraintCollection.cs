/*
 * Holds GeneralConstraint values as a blob collection and can return a copy with the empty entries
 * removed.
 */
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class GeneralConstraintCollection : BlobValueCollection<GeneralConstraint>
    {
        public GeneralConstraintCollection()
        {
        }

        public GeneralConstraintCollection(IEnumerable<GeneralConstraint> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<GeneralConstraint> WithoutEmpty()
        {
            // Keeps entries whose Use is false or that set any bound, so an entry with Use true
            // and no Minimum, Maximum, LowerLimit or UpperLimit is dropped.
            return new GeneralConstraintCollection(this.Where(x => !x.Use || x.Minimum.HasValue || x.Maximum.HasValue || x.LowerLimit.HasValue || x.UpperLimit.HasValue));
        }
    }
}
