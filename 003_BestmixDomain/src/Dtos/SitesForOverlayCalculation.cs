/*
 * Pairs a set of site IDs grouped under branch IDs with a flat set of site IDs needed for an
 * overlay calculation.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class SitesForOverlayCalculation
    {
        public Dictionary<int, HashSet<int>> SitesPerBranch { get; }

        public HashSet<int> SitesNeededForCalculation { get; }

        /// <summary>
        /// Starts with two empty collections that callers fill through the getters.
        /// </summary>
        public SitesForOverlayCalculation() : this(new Dictionary<int, HashSet<int>>(), new HashSet<int>())
        {
        }

        public SitesForOverlayCalculation(Dictionary<int, HashSet<int>> sitesPerBranch, HashSet<int> sitesNeededForCalculation)
        {
            SitesPerBranch = sitesPerBranch;
            SitesNeededForCalculation = sitesNeededForCalculation;
        }
    }
}
