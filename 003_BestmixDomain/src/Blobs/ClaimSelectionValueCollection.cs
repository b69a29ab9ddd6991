/*
 * Holds claim selection entries and turns them into an ordered list of claim ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ClaimSelectionValueCollection : BlobValueCollection<ClaimSelectionValue>
    {
        public ClaimSelectionValueCollection()
        {

        }
        public ClaimSelectionValueCollection(IEnumerable<ClaimSelectionValue> content) 
                : base(content)
        {
            
        }

        /// <summary>
        /// Gets the claim sequence.
        /// </summary>
        /// <param name="excludeBlockedBySecurity">if set to <c>true</c> [exclude blocked by security].</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public List<int> GetClaimSequence(bool excludeBlockedBySecurity = false)
        {
            // Optionally drops entries whose claim is blocked by security, sorts the rest by
            // ascending Sequence and projects ClaimId. For example, sequences 3, 1, 2 for claims
            // 30, 10, 20 give [10, 20, 30]. OrderBy is stable, so equal sequences keep collection
            // order.
            return this
                .Where(x => !excludeBlockedBySecurity || x.Claim.BlockedBySecurity == false)
                .OrderBy(x => x.Sequence).Select(x => x.ClaimId).ToList();
        }
    }
}
