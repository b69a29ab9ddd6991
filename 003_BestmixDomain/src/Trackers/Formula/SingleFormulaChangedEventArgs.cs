/*
 * Event payload for SingleFormulaChanges trackers; it adds nothing to the base pair of current and
 * previous flag values.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Formula
{
    public class SingleFormulaChangedEventArgs : ChangesTrackerEventArgsBase<SingleFormulaChanges>
    {
        public SingleFormulaChangedEventArgs()
            : base()
        {
        }       
    }
}
