/*
 * Typed blob collection of SnapshotAnalysisRow items, adding no members of its own.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    public class SnapshotAnalysisRowCollection : BlobValueCollection<SnapshotAnalysisRow>
    {
    }
}
