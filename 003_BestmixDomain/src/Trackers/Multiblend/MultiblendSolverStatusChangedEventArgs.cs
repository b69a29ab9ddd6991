/*
 * Immutable pair of new and previous MultiblendSolverStatus values delivered with
 * MultiblendSolverStatusTracker's ValueChanged event.
 */
using System;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class MultiblendSolverStatusChangedEventArgs : EventArgs
    {
        public MultiblendSolverStatus CurrentStatus { get; }
        public MultiblendSolverStatus OldStatus { get; }

        public MultiblendSolverStatusChangedEventArgs(MultiblendSolverStatus current, MultiblendSolverStatus old)
        {
            CurrentStatus = current;
            OldStatus = old;
        }
    }
}
