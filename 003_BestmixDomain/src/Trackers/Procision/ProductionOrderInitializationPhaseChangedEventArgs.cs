/*
 * Sealed, immutable payload with the new and previous ProductionOrderInitializationPhase, passed
 * when that phase tracker's current step changes.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public sealed class ProductionOrderInitializationPhaseChangedEventArgs :EventArgs
    {
        public ProductionOrderInitializationPhase CurrentPhase { get; }
        public ProductionOrderInitializationPhase OldPhase { get; }

        public ProductionOrderInitializationPhaseChangedEventArgs(ProductionOrderInitializationPhase current, ProductionOrderInitializationPhase old)
        {
            CurrentPhase = current;
            OldPhase = old;
        }
    }
}
