/*
 * Binds the sequence-step tracker to CompareFormulaPhase by building the event args that carry the
 * new and old phase.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Formula
{
    public class CompareFormulaPhaseTracker : SequenceStepTrackerBase<CompareFormulaPhase, CompareFormulaPhaseChangedEventArgs>
    {
        protected override CompareFormulaPhaseChangedEventArgs CreateEventArgs(CompareFormulaPhase newValue, CompareFormulaPhase oldValue)
        {
            return new CompareFormulaPhaseChangedEventArgs(newValue, oldValue);
        }
    }
}
