/*
 * Carries composition component ids twice: as a flat list, and as lists grouped under each
 * combination id in a dictionary. The constructor stores both references as given.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class GetAllCompositionLayoutComponentsResult
    {
        public GetAllCompositionLayoutComponentsResult(List<int> compositionComponentIds, Dictionary<int, List<int>> compositionComponentIdByCombinationId)
        {
            CompositionComponentIds = compositionComponentIds;
            CompositionComponentIdByCombinationId = compositionComponentIdByCombinationId;
        }

        public List<int> CompositionComponentIds { get; set; }
        public Dictionary<int, List<int>> CompositionComponentIdByCombinationId { get; set; }
    }
}
