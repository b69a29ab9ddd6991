/*
 * Keeps a claims collection complete and sorted against the full list of known claims, and derives
 * ingredient claim values from a collection. The instance methods add a ClaimValue for each known
 * claim id not yet present, then sort by claim code. The static methods resolve the declared or
 * calculated status into StatusName.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers
{
    public class ClaimHelper
    {
        private readonly IEnumerable<ListClaim> _allClaims;

        public ClaimHelper(IEnumerable<ListClaim> allClaims)
        {
            _allClaims = allClaims;
        }

        public void OrderByCode(ClaimsCollection claims)
        {
            if (claims == null) return;
            List<ClaimValue> orderedClaims = claims.OrderBy(x => x.Claim.Code).ToList();
            // Clears and re-adds instead of returning a new list, so the caller's own collection
            // instance ends up reordered.
            claims.Clear();
            claims.AddRange(orderedClaims);
        }

        public void FillMissingClaims(ClaimsCollection claims, bool initializeStatuses)
        {
            if (claims == null) return;
            HashSet<int> existingClaimIds = new HashSet<int>(claims.Select(x => x.ClaimId));
            foreach (ListClaim listClaim in _allClaims)
            {
                // HashSet.Add returns false for ids already seen, so claims that are already
                // present and repeated ids in the full list are both skipped.
                if (existingClaimIds.Add(listClaim.Id))
                {
                    ClaimValue claimValue = new ClaimValue { ClaimId = listClaim.Id };
                    if (initializeStatuses) claimValue.StatusName = BestmixClaimStatus.Unknown.Name;

                    claims.Add(claimValue);
                }
            }
        }

        public void FillMissingClaimsInOrder(ClaimsCollection claims, bool initializeStatuses = false)
        {
            // Filling comes first, so the newly added entries take part in the sort.
            FillMissingClaims(claims, initializeStatuses);
            OrderByCode(claims);
        }

        public static ClaimsCollection GetIngredientClaimValues(ClaimsCollection claims)
        {
            // Empty claims are dropped before the statuses are resolved, and the result is
            // returned as a new collection.
            ClaimsCollection clonedClaims = new ClaimsCollection(claims.WithoutEmpty().Clone());
            clonedClaims.ForEach(CalculateIngredientClaimStatus);
            return clonedClaims;
        }

        public static void CalculateIngredientClaimStatus(ClaimValue claim)
        {
            // A declared status wins over the calculated one. Clearing DeclarationStatusName
            // afterwards leaves only the resolved StatusName.
            claim.StatusName = claim.DeclarationStatusName ?? claim.DisplayCalculatedStatusName;
            claim.DeclarationStatusName = null;
        }
    }
}
