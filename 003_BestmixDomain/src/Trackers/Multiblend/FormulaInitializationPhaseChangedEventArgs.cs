/*
 * Carries the new and previous FormulaInitializationPhase when that tracker's step changes; both
 * are set once in the constructor.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaInitializationPhaseChangedEventArgs : EventArgs
    {
        public FormulaInitializationPhase CurrentPhase { get; }
        public FormulaInitializationPhase OldPhase { get; }

        public FormulaInitializationPhaseChangedEventArgs(FormulaInitializationPhase current, FormulaInitializationPhase old)
        {
            CurrentPhase = current;
            OldPhase = old;
        }
    }
}
