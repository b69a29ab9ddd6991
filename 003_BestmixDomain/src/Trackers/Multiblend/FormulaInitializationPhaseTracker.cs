/*
 * Step tracker over FormulaInitializationPhase; its only job is to wrap each transition's new and
 * old phase in the matching event args.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaInitializationPhaseTracker : SequenceStepTrackerBase<FormulaInitializationPhase, FormulaInitializationPhaseChangedEventArgs>
    {
        protected override FormulaInitializationPhaseChangedEventArgs CreateEventArgs(FormulaInitializationPhase newValue, FormulaInitializationPhase oldValue)
        {
            return new FormulaInitializationPhaseChangedEventArgs(newValue, oldValue);
        }
    } 
}
