/*
 * Root container for a session's snapshots: the snapshot contexts, the global snapshot data, and
 * snapshot data per dimension and per dimension and site. Neither getter returns null: when the
 * lookup yields nothing, it returns a newly created empty dummy that is not stored, so anything
 * written into it is lost.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Generic;

using Norrorel.Framework.Extensions;

public class RecipeMultiblendSnapshots
{
    public RecipeMultiblendSnapshots()
    {
        SnapshotContexts = new List<RecipeMultiblendSnapshotContext>();
        Snapshots = new List<RecipeMultiblendSnapshotData>();
        SnapshotsByDimensionId = new Dictionary<int, RecipeMultiblendSnapshotsForDimension>();
        SnapshotsBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>>();
    }

    public List<RecipeMultiblendSnapshotContext> SnapshotContexts { get; }
    public List<RecipeMultiblendSnapshotData> Snapshots { get; }
    public Dictionary<int, RecipeMultiblendSnapshotsForDimension> SnapshotsByDimensionId { get; }
    public Dictionary<int, Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>> SnapshotsBySiteIdByDimensionId { get; }

    public RecipeMultiblendSnapshotsForDimensionAndSite GetSnapshotsDataForDimensionAndSite(int dimensionId, int siteId)
    {
        // Looks up the dimension first, then the site; either one missing leads to the dummy.
        return SnapshotsBySiteIdByDimensionId.GetValueForKey(dimensionId)?.GetValueForKey(siteId) ?? RecipeMultiblendSnapshotsForDimensionAndSite.CreateDummy();
    }

    public RecipeMultiblendSnapshotsForDimension GetSnapshotsDataForDimension(int dimensionId)
    {
        return SnapshotsByDimensionId.GetValueForKey(dimensionId) ?? RecipeMultiblendSnapshotsForDimension.CreateDummy();
    }
}
