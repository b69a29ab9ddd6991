/*
 * Holds the composition material typed ids gathered from recipes. Partial results are folded into
 * one by calling MergeData on an instance from CreateEmpty.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetMaterialTypedIdsFromRecipesResponse
    {
        public HashSet<NorrorelTypedId> CompositionMaterials { get; }

        public GetMaterialTypedIdsFromRecipesResponse(HashSet<NorrorelTypedId> compositionMaterials)
        {
            CompositionMaterials = compositionMaterials;
        }

        public static GetMaterialTypedIdsFromRecipesResponse CreateEmpty()
        {
            return new GetMaterialTypedIdsFromRecipesResponse(new HashSet<NorrorelTypedId>());
        }

        public void MergeData(GetMaterialTypedIdsFromRecipesResponse otherResponse)
        {
            if (otherResponse == null)
            {
                return;
            }

            // UnionWith adds only ids not yet present, so duplicates across responses collapse,
            // and the set given to the constructor is the one modified.
            CompositionMaterials.UnionWith(otherResponse.CompositionMaterials);
        }
    }
}
