/*
 * Per-dimension list of snapshot data. CreateDummy supplies the empty fallback returned when a
 * dimension has no entry.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Generic;

public class RecipeMultiblendSnapshotsForDimension
{
    public RecipeMultiblendSnapshotsForDimension()
    {
        Snapshots = new List<RecipeMultiblendSnapshotDataForDimension>();
    }

    public List<RecipeMultiblendSnapshotDataForDimension> Snapshots { get; }

    public static RecipeMultiblendSnapshotsForDimension CreateDummy()
    {
        return new RecipeMultiblendSnapshotsForDimension();
    }
}
