/*
 * Flag tracker for SingleFormulaChanges that inherits all dirty-bit logic and is also marked as an
 * IMetaModelObject.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Formula
{
    public class SingleFormulaChangesTracker : ChangesTrackerBase<SingleFormulaChanges, SingleFormulaChangedEventArgs>, IMetaModelObject
    {
    }
}
