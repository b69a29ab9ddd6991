/*
 * Read-only pair of lists set once in the constructor: active lots and non-active product ids.
 * Only the references are fixed, so the list contents can still change.
 */
using System.Collections.Generic;
using Bestmix.Domain.ListObjects.Procision;

namespace Bestmix.Domain.Dtos.Procision
{
    public class GetActiveListLotsResult
    {
        public GetActiveListLotsResult(List<ListLot> activeListLots, List<int> nonActiveProductIds)
        {
            ActiveListLots = activeListLots;
            NonActiveProductIds = nonActiveProductIds;
        }

        public List<ListLot> ActiveListLots { get; }

        public List<int> NonActiveProductIds { get; }
    }
}
