/*
 * Holds materials keyed by typed id, plus a flag saying they must be recalculated. The flag starts
 * true and is set true again whenever the cache is cleared.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProcisionMaterialsCache
    {
        public bool RecalculateMaterials { get; set; }
        /// <summary>
        /// Get-only, so the same dictionary instance is kept for the life of the cache and is only
        /// cleared, never replaced.
        /// </summary>
        public Dictionary<NorrorelTypedId, ProcisionMaterial> ProcisionMaterialByTypedId { get; }

        public ProcisionMaterialsCache()
        {
            RecalculateMaterials = true;
            ProcisionMaterialByTypedId = new Dictionary<NorrorelTypedId, ProcisionMaterial>();
        }

        public void ResetMaterials()
        {
            RecalculateMaterials = true;
            ProcisionMaterialByTypedId.Clear();
        }
    }
}
