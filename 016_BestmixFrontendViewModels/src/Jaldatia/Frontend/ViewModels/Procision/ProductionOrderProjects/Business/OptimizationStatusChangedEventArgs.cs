using System;
using Jaldatia.Domain.NorrorelEnums;

namespace Jaldatia.Frontend.ViewModels.Procision.ProductionOrderProjects.Business
{
    public class OptimizationStatusChangedEventArgs : EventArgs
    {
        public OptimizationStatusChangedEventArgs(JaldatiaFormulaOptimizationStatus optimizationStatus, double? totalPrice, double? totalPricePerWeightUnit)
        {
            // Only the status is required; a null status throws here, while either price may stay
            // null.
            OptimizationStatus = optimizationStatus ?? throw new ArgumentNullException(nameof(optimizationStatus));
            TotalPrice = totalPrice;
            TotalPricePerWeightUnit = totalPricePerWeightUnit;
        }

        public JaldatiaFormulaOptimizationStatus OptimizationStatus { get; }
        /// <summary>
        /// Nullable, so a status can be raised without any total price.
        /// </summary>
        public double? TotalPrice { get; }
        public double? TotalPricePerWeightUnit { get; }
    }
}
