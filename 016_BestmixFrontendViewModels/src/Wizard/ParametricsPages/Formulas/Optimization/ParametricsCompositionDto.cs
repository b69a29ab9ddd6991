/*
 * Immutable holder of the material id, parent formula id and concentrate flag for a composition
 * parametrics run, exposed through SharedCompositionParametrics; both ids are required, and a null
 * id makes the constructor throw ArgumentNullException.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    // Wraps composition-level metadata needed by parametric operations
    public class ParametricsCompositionDto
    {
        public ParametricsCompositionDto(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, bool isConcentrate)
        {
            MaterialTypedId = materialTypedId ?? throw new System.ArgumentNullException(nameof(materialTypedId));
            ParentFormulaTypedId = parentFormulaTypedId ?? throw new System.ArgumentNullException(nameof(parentFormulaTypedId));
            IsConcentrate = isConcentrate;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public NorrorelTypedId ParentFormulaTypedId { get; }
        public bool IsConcentrate { get; }
    }
}
