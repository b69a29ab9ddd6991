/*
 * Dirty-bit tracker for FormulaProjectChanges; every member is inherited, and it is also an
 * IMetaModelObject.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaProjectChangesTracker : ChangesTrackerBase<FormulaProjectChanges, FormulaProjectChangedEventArgs>, IMetaModelObject
    {
    }
}
