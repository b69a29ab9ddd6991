using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Materials;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    /// <summary>
    /// Observable collection of snapshot rows for binding the comparison grid.
    /// </summary>
    public class SnapshotCompositionRowCollection : NorrorelObservableCollection<SnapshotCompositionRow>
    {
        public SnapshotCompositionRowCollection() { }
    }
}
