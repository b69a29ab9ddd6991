/*
 * Bundles what one production-order snapshot recorded: the composition per node, the nutrient
 * analysis, the parameter values and a price that may be null. All four are fixed at construction,
 * and the three parts are held by reference.
 */
namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotData
{
    public ProductionOrderSnapshotData(ProductionOrderSnapshotCompositionData snapshotCompositionData,
        ProductionOrderSnapshotAnalysisData snapshotAnalysisData,
        ProductionOrderSnapshotParametersData snapshotParametersData,
        double? price)
    {
        SnapshotCompositionData = snapshotCompositionData;

        SnapshotAnalysisData = snapshotAnalysisData;
        
        SnapshotParametersData = snapshotParametersData;
        
        Price = price;
    }

    public ProductionOrderSnapshotCompositionData SnapshotCompositionData { get; }

    public ProductionOrderSnapshotAnalysisData SnapshotAnalysisData { get; }
    
    public ProductionOrderSnapshotParametersData SnapshotParametersData { get; }

    
    public double? Price { get;  }
}
