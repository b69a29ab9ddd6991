/*
 * Immutable pair of new and previous ProductionOrderProjectPhase values delivered with
 * ProductionOrderProjectPhaseTracker's ValueChanged event.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public class ProductionOrderProjectPhaseChangedEventArgs : EventArgs
    {
        public ProductionOrderProjectPhase CurrentPhase { get; }
        public ProductionOrderProjectPhase OldPhase { get; }

        public ProductionOrderProjectPhaseChangedEventArgs(ProductionOrderProjectPhase current, ProductionOrderProjectPhase old)
        {
            CurrentPhase = current;
            OldPhase = old;
        }
    }
}
