/*
 * Holds one snapshot's multiblend constraint data, not split by dimension.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;

public class RecipeMultiblendSnapshotData
{
    public SnapshotMultiblendConstraintsData MultiblendConstraintsData { get; set; }
}
