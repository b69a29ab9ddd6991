/*
 * Strips from an analysis every value whose nutrient id is not among the ids given at
 * construction, and writes a trace naming the owner and the removed ids whenever anything was
 * removed.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public class DeletedNutrientCleaner
{
    private readonly HashSet<int> _allExistingNutrientIds;

    public DeletedNutrientCleaner(IEnumerable<int> allExistingNutrientIds)
    {
        // Copied into a new set for fast lookups, so later changes to the source sequence are not
        // seen.
        _allExistingNutrientIds = [.. allExistingNutrientIds];
    }

    public void CleanAnalysis(IHasAnalysis hasAnalysis)
    {
        var deletedAnalysisValues
            = hasAnalysis.Analysis.RemoveAll(x => _allExistingNutrientIds.Contains(x.NutrientId) == false);

        if (deletedAnalysisValues.IsNotNullOrEmpty())
        {
            NorrorelTracker.TrackTrace(
                NorrorelTrackCategory.Other,
                $"Deleted nutrients id's removed from '{(hasAnalysis as IDomainObject)?.GetTypedId().ToString() ?? hasAnalysis.ToString()}' (Removed id(s) : {string.Join(',', deletedAnalysisValues.Select(x => x.NutrientId))})");
        }
    }
}
