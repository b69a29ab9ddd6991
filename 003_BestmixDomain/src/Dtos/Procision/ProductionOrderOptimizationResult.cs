/*
 * Holds a production order's optimization outcome: its price, which may be null, and whether the
 * solution was suboptimal.
 */
namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderOptimizationResult
    {
        public ProductionOrderOptimizationResult(int productionOrderId, double? price, bool isSubOptimal)
        {
            // All three values are fixed here and exposed through get-only properties.
            ProductionOrderId = productionOrderId;
            Price = price;
            IsSubOptimal = isSubOptimal;
        }

        public int ProductionOrderId { get; }
        public double? Price { get; }
        public bool IsSubOptimal { get; }
    }
}
