/*
 * Immutable pair of new and previous FormulaProjectPhase values passed with
 * FormulaProjectPhaseTracker's ValueChanged event.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaProjectPhaseChangedEventArgs : EventArgs
    {
        public FormulaProjectPhase CurrentPhase { get; }
        public FormulaProjectPhase OldPhase { get; }

        public FormulaProjectPhaseChangedEventArgs(FormulaProjectPhase current, FormulaProjectPhase old)
        {
            CurrentPhase = current;
            OldPhase = old;
        }
    }
}
