/*
 * An observable collection type for snapshot composition rows, adding no members of its own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    public class SnapshotCompositionRowCollection : NorrorelObservableCollection<SnapshotCompositionRow>
    {
        public SnapshotCompositionRowCollection() { }
    }
}
