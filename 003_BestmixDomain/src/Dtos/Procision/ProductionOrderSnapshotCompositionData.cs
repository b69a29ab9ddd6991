/*
 * Holds the per-node composition of a production-order snapshot, keyed by material tree node id.
 * Each SnapshotCompositionNodeData copies the visual percentage and allocated quantity from a
 * ProductionOrderMaterialNodeData and derives a quantity per batch.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotCompositionData
{
    public ProductionOrderSnapshotCompositionData(MaterialTree materialTree)
    {
        // Starts empty; callers add one entry per node id.
        SnapshotCompositionDataByNodeId = new Dictionary<int, SnapshotCompositionNodeData>(); 
    }

    public Dictionary<int, SnapshotCompositionNodeData> SnapshotCompositionDataByNodeId { get; }
}

public class SnapshotCompositionNodeData
{
    public SnapshotCompositionNodeData(ProductionOrderMaterialNodeData productionOrderMaterialNodeData, int numberOfBatches, int materialId, string domainTypeName)
    {
        MaterialId = materialId;
        DomainTypeName = domainTypeName;
        PercentagePOValue = productionOrderMaterialNodeData.ProductionOrderVisualAmountPercentageMain;
        AllocatedQuantityValue = productionOrderMaterialNodeData.VisualAllocatedQuantity;
        // Splits the allocated quantity evenly over the batches, so 1000 allocated over 4 batches
        // gives 250 per batch.
        QuantityPerBatchValue = productionOrderMaterialNodeData.VisualAllocatedQuantity / numberOfBatches;
    }

    public int MaterialId { get; }
    public string DomainTypeName { get; }

    public double? PercentagePOValue { get; }
    public double? AllocatedQuantityValue { get; }
    public double? QuantityPerBatchValue { get; }
}
