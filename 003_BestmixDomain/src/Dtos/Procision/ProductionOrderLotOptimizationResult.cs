/*
 * Holds one lot's optimization outcome, with the amount starting at zero and the other values
 * unset.
 */
namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderLotOptimizationResult
    {
        public ProductionOrderLotOptimizationResult(int lotId)
        {
            LotId = lotId;
            // Starts at 0 rather than null, so a lot that is never assigned an amount still
            // reports zero.
            Amount = 0;
        }

        public int LotId { get; set; }
        public double? Amount { get; set; }
        public double? VisualPriceOnProduct { get; set; }
        public double? AveragePackagingSize { get; set; }
    }
}
