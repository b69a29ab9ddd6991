/*
 * Carries an optimization status with an optional total price and price per weight unit as event
 * data, so a handler reads all three values, each set once by the constructor.
 */
using System;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business
{
    public class OptimizationStatusChangedEventArgs : EventArgs
    {
        public OptimizationStatusChangedEventArgs(BestmixFormulaOptimizationStatus optimizationStatus, double? totalPrice, double? totalPricePerWeightUnit)
        {
            // A null status throws at once, while either price may stay null.
            OptimizationStatus = optimizationStatus ?? throw new ArgumentNullException(nameof(optimizationStatus));
            TotalPrice = totalPrice;
            TotalPricePerWeightUnit = totalPricePerWeightUnit;
        }

        public BestmixFormulaOptimizationStatus OptimizationStatus { get; }
        public double? TotalPrice { get; }
        public double? TotalPricePerWeightUnit { get; }
    }
}
