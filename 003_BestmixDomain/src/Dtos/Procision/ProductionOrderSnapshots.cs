/*
 * Accumulates the snapshots of a production order as a list of contexts and a list of snapshot
 * data. Both lists start empty, and neither property has a setter, so the lists cannot be
 * replaced.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshots
{
    public ProductionOrderSnapshots()
    {
        SnapshotContexts = new List<ProductionOrderSnapshotContext>();
        SnapshotData = new List<ProductionOrderSnapshotData>();
    }

    public List<ProductionOrderSnapshotContext> SnapshotContexts { get; }
    public List<ProductionOrderSnapshotData> SnapshotData { get; }
}
