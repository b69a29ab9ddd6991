/*
 * Carries the new and previous CompareFormulaPhase for a phase-change notification; both are fixed
 * at construction.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Formula
{
    public class CompareFormulaPhaseChangedEventArgs : EventArgs
    {
        public CompareFormulaPhase CurrentPhase { get; }
        public CompareFormulaPhase OldPhase { get; }

        public CompareFormulaPhaseChangedEventArgs(CompareFormulaPhase current, CompareFormulaPhase old)
        {
            CurrentPhase = current;
            OldPhase = old;
        }
    }
}
