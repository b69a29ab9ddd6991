/*
 * Pairs a composition value with the typed id of its parent formula. Both are set only in the
 * constructor and cannot change afterwards, because the setters are private.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FlattenedCompositionValue
    {
        public NorrorelTypedId ParentFormulaTypedId { get; private set; }

        public CompositionValue CompositionValue { get; private set; }
        public FlattenedCompositionValue(NorrorelTypedId parentFormulaTypedId, CompositionValue compositionValue)
        {
            ParentFormulaTypedId = parentFormulaTypedId;
            CompositionValue = compositionValue;
        }
    }
}
