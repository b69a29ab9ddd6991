/*
 * TrackerChanged payload for FormulaProjectChanges, holding the current and previous masks.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaProjectChangedEventArgs : ChangesTrackerEventArgsBase<FormulaProjectChanges>
    {
        public FormulaProjectChangedEventArgs()
            : base()
        {
        }       
    }
}
