/*
 * Holds eight material-availability lookups as a private nested class of the optimizer. They come
 * in pairs: each map with two int keys above a NorrorelTypedId key is matched by a map with one
 * int key above the same material key.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    private class AvailabilityData
    {
        /// <summary>
        /// Auto-properties here start null, so a map must be assigned before it is indexed.
        /// </summary>
        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId { get; set; }
        /// <summary>
        /// Drops the outer int level of the map above, so a lookup needs one int and a typed id.
        /// </summary>
        public Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> AvailabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId { get; set; }
        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> AvailabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId { get; set; }
        public Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> AvailabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId { get; set; }
        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId { get; set; }
        public Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> AvailabilityMarketGlobalDimensionByMaterialTypedIdBySiteId { get; set; }
        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> AvailabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId { get; set; }
        public Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> AvailabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId { get; set; }
    }
}
