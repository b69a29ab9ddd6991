/*
 * Sequences rows of a type implementing IHasDisplaySequence by their own DisplaySequence. A cell
 * value is unboxed directly to double?, every object counts as force-included, and nothing is
 * forced to the bottom.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DynamicQueries
{

    public class NorrorelInternalSequencer<T> : INorrorelSequencer where T: IHasDisplaySequence
    {
        public string SequenceFieldName => nameof(IHasDisplaySequence.DisplaySequence);
        public double? GetSequenceForValue(object cellvalue)
        {
            return (double?)cellvalue;
        }

        public double? GetSequenceForRow(object rowobject)
        {
            return ((T)rowobject).DisplaySequence;
        }

        public bool IsForcedIncluded(object obj)
        {
            return true;
        }

        public bool ForceOnBottom { get { return false; } }
    }
}
