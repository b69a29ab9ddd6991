/*
 * Resolves an optional claim selection table id to the claim sequence stored in that cached table.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.ClaimSelectionTables;

public class ClaimSelectionHelper(IBestmixSharedBusinessServices sharedBusinessServices)
{
    public async Task<List<int>> GetClaimSelection(int? claimSelectionTableId)
    {
        // A null id yields an empty list, while an id whose table the cache does not return yields
        // null.
        if (claimSelectionTableId is not null)
        {
            var claimSelectionTable = await sharedBusinessServices.DomainObjectCache.Cache<ClaimSelectionTable>(claimSelectionTableId.Value);
            return claimSelectionTable?.ClaimSelectionValues.GetClaimSequence();
        }
        return [];
    }
}
