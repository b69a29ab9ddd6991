/*
 * Holds one material's optimization outcome, keyed by id and type name, with counters that start
 * at zero and are set later.
 */
namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderMaterialOptimizationResult
    {
        public ProductionOrderMaterialOptimizationResult(int id, string materialTypeName)
        {
            // Id and type name are fixed here; the amount, available quantity and lot count are
            // reset to zero and stay writable.
            Id = id;
            MaterialTypeName = materialTypeName;
            Amount = 0.0;
            AvailableQuantity = 0.0;
            NumberOfLots = 0;
        }

        public int Id { get; }
        public string MaterialTypeName { get; }
        public double Amount { get; set; }
        public double AvailableQuantity { get; set; }
        public int NumberOfLots { get; set; }
    }
}
