/*
 * Step tracker over MultiblendSolverStatus values; its only override wraps each new and old status
 * in the matching event args.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class MultiblendSolverStatusTracker : SequenceStepTrackerBase<MultiblendSolverStatus, MultiblendSolverStatusChangedEventArgs>
    {
        protected override MultiblendSolverStatusChangedEventArgs CreateEventArgs(MultiblendSolverStatus newValue, MultiblendSolverStatus oldValue)
        {
            return new MultiblendSolverStatusChangedEventArgs(newValue, oldValue);
        }
    }
}
