/*
 * Bundles the inputs for livestock feeding as settable collections that each start empty, so a
 * caller can add stage entries, parameter values and rations without first creating the
 * containers.
 */
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.LivestockFeeding
{
    public class LivestockFeedingData
    {
        /// <summary>
        /// De key is de livestockstageid
        /// </summary>
        public Dictionary<int, int> LivestockStageWithRation { get; set; } = new Dictionary<int, int>();
        public List<LivestockBoundaryParameterValue> BoundaryParameterValues { get; set; } = new List<LivestockBoundaryParameterValue>();
        public List<LivestockAnimalParameterValue> LivestockAnimalParameterValues { get; set; } = new List<LivestockAnimalParameterValue>();

        public List<Ration> InitializedRations { get; set; } = new List<Ration>();
    }
}
