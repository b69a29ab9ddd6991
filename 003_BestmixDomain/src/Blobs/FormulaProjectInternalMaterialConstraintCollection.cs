/*
 * Holds the internal-material constraints of a formula project and looks them up by domain key.
 * Find builds a temporary constraint to compute the key. WithoutEmpty copies only the entries
 * whose HasValue is true into a new collection, leaving this one unchanged.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectInternalMaterialConstraintCollection : BlobValueCollection<FormulaProjectInternalMaterialConstraint>
    {
        #region constructor
        public FormulaProjectInternalMaterialConstraintCollection()
        {

        }

        public FormulaProjectInternalMaterialConstraintCollection(IEnumerable<FormulaProjectInternalMaterialConstraint> constraints)
        {
            this.AddRange(constraints);
        }
        #endregion

        public FormulaProjectInternalMaterialConstraint Find(int id, string domainSubTypeName, int siteId, int? dimensionId)
        {
            // The temporary constraint follows the same three-part or four-part key rule, so a
            // null dimensionId matches entries stored without a dimension.
            return GetByDomainKey(new FormulaProjectInternalMaterialConstraint(
                id,
                domainSubTypeName,
                siteId,
                dimensionId)
            .DomainKey);
        }
        
        /// <inheritdoc/>
        public override BlobValueCollection<FormulaProjectInternalMaterialConstraint> WithoutEmpty()
        {
            return new FormulaProjectInternalMaterialConstraintCollection(this.Where(x => x.HasValue));
        }
    }
}
