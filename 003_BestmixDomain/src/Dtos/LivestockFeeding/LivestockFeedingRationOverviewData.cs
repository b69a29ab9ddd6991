/*
 * Carries the stage map and boundary parameter values also found in LivestockFeedingData, without
 * animal parameter values or rations; both collections start empty rather than null.
 */
using Bestmix.Domain.Blobs.Customer;
using System.Collections.Generic;
using System.Web;

namespace Bestmix.Domain.Dtos.LivestockFeeding
{
    public class LivestockFeedingRationOverviewData
    {
        /// <summary>
        /// De key is de livestockstageid
        /// </summary>
        public Dictionary<int, int> LivestockStageWithRation { get; set; } = new Dictionary<int, int>();
        public List<LivestockBoundaryParameterValue> BoundaryParameterValues { get; set; } = new List<LivestockBoundaryParameterValue>();
    }
}
