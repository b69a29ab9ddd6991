/*
 * Step tracker over FormulaProjectPhase; it only supplies the factory that packs each transition's
 * new and old phase into event args.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaProjectPhaseTracker : SequenceStepTrackerBase<FormulaProjectPhase, FormulaProjectPhaseChangedEventArgs>
    {
        protected override FormulaProjectPhaseChangedEventArgs CreateEventArgs(FormulaProjectPhase newValue, FormulaProjectPhase oldValue)
        {
            return new FormulaProjectPhaseChangedEventArgs(newValue, oldValue);
        }
    }
}
