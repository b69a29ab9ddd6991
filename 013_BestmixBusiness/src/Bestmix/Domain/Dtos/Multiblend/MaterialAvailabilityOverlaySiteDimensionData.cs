/*
 * Record holding two caller-supplied hash sets; its generated equality compares the sets by
 * reference, not by their contents.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public record MaterialAvailabilityOverlaySiteDimensionData
    {
        public MaterialAvailabilityOverlaySiteDimensionData(HashSet<(int, int?)> siteDimensionPairs, HashSet<int> dimensionIds)
        {
            SiteDimensionPairs = siteDimensionPairs;
            DimensionIds = dimensionIds;
        }

        /// <summary>
        /// The second tuple item is nullable, so a pair can lack it.
        /// </summary>
        public HashSet<(int, int?)> SiteDimensionPairs { get; set; }

        public HashSet<int> DimensionIds { get; set; }
    }
}
