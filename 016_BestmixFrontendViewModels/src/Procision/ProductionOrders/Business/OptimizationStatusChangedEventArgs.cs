/*
 * Event data handing a formula optimization status to handlers; the constructor throws
 * ArgumentNullException on null, so OptimizationStatus is never null and cannot change afterwards.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    using System;

    using Bestmix.Domain.NorrorelEnums;

    public class OptimizationStatusChangedEventArgs : EventArgs
    {
        public OptimizationStatusChangedEventArgs(BestmixFormulaOptimizationStatus optimizationStatus)
        {
            OptimizationStatus = optimizationStatus ?? throw new ArgumentNullException(nameof(optimizationStatus));
        }

        public BestmixFormulaOptimizationStatus OptimizationStatus { get; }
    }
}
