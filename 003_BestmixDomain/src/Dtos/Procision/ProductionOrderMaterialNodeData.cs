/*
 * Holds fixed display and allocation figures for one material node of a production order, given
 * all at once in the constructor. The quantity and percentage values are nullable, so a figure
 * that is not present stays null rather than zero. The only constructor sets IsInitialized to
 * true, so every instance starts marked initialized.
 */
namespace Bestmix.Domain.Dtos.Procision
{
    public sealed class ProductionOrderMaterialNodeData
    {
        public ProductionOrderMaterialNodeData(double? allocatedQuantity, double? visualAllocatedQuantity, double? productVisualAmountAbsolute, double? productVisualAmountPercentage, double? productionOrderVisualAmountPercentage, double? productionOrderVisualAmountPercentageMain, double? previousProductionOrderVisualAmountPercentageMain, int allocatedLots)
        {
            AllocatedQuantity = allocatedQuantity;
            VisualAllocatedQuantity = visualAllocatedQuantity;
            ProductVisualAmountAbsolute = productVisualAmountAbsolute;
            ProductVisualAmountPercentage = productVisualAmountPercentage;
            ProductionOrderVisualAmountPercentage = productionOrderVisualAmountPercentage;
            ProductionOrderVisualAmountPercentageMain = productionOrderVisualAmountPercentageMain;
            PreviousProductionOrderVisualAmountPercentageMain = previousProductionOrderVisualAmountPercentageMain;
            AllocatedLots = allocatedLots;
            IsInitialized = true;
        }

        /// <summary>
        /// A public mutable field, unlike the get-only properties, so code outside the constructor
        /// can clear it later; it is true right after construction.
        /// </summary>
        public bool IsInitialized;
        public double? AllocatedQuantity { get; }
        public double? VisualAllocatedQuantity { get; }
        public double? ProductVisualAmountAbsolute { get; }
        public double? ProductVisualAmountPercentage { get; }
        public double? ProductionOrderVisualAmountPercentage { get; }
        public double? ProductionOrderVisualAmountPercentageMain { get; }
        public double? PreviousProductionOrderVisualAmountPercentageMain { get; }
        /// <summary>
        /// Count of lots allocated to the material; not nullable, so it is always a number.
        /// </summary>
        public int AllocatedLots { get; }
    }
}
