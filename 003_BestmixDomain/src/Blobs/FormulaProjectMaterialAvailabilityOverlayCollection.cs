/*
 * Holds availability overlays and looks one up by rebuilding the domain key it would carry.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectMaterialAvailabilityOverlayCollection : BlobValueCollection<FormulaProjectMaterialAvailabilityOverlay>
    {
        public FormulaProjectMaterialAvailabilityOverlayCollection()
        {
        }

        public FormulaProjectMaterialAvailabilityOverlayCollection(
          IEnumerable<FormulaProjectMaterialAvailabilityOverlay> content)
        {
            this.AddRange(content);
        }

        /// <summary>
        /// A temporary overlay built from the same four parts yields a key equal to a stored
        /// entry's; IsAvailable plays no part in the match.
        /// </summary>
        public FormulaProjectMaterialAvailabilityOverlay Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId) => this.GetByDomainKey(new FormulaProjectMaterialAvailabilityOverlay(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId).DomainKey);
    }
}
