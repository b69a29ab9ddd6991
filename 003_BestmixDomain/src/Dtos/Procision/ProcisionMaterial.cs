/*
 * Tracks one material by its typed id, together with the main production orders it takes part in.
 * Both collections start empty and can be filled or replaced later.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProcisionMaterial
    {
        /// <summary>
        /// The typed id is fixed here, since its property has no setter.
        /// </summary>
        public ProcisionMaterial(NorrorelTypedId materialTypedId)
        {
            MaterialTypedId = materialTypedId;
            ParticipatingMainProductionOrderIds = new HashSet<int>();
            ParticipatingMainProductionOrderIdByIncludeId = new Dictionary<int, int>();
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public HashSet<int> ParticipatingMainProductionOrderIds { get; set; }
        public Dictionary<int, int> ParticipatingMainProductionOrderIdByIncludeId { get; set; }
    }
}
