/*
 * Immutable carrier for the nutrient settings of an analysis parametrics run: nutrient id, unit,
 * decimal count and value type. SharedAnalysisParametrics reads them through forwarding
 * properties.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    // Carries analysis parameters used by parametric operations and UI
    public class ParametricsAnalysisDto
    {
        public ParametricsAnalysisDto(
            int nutrientId,
            ListUnit unit,
            int numberOfDecimals,
            BestmixFormulaNutrientValueType nutrientValueType)
        {
            NutrientId = nutrientId;
            // Only the unit and the value type are null-checked. The two integers are stored
            // without range checks, so a negative nutrient id or decimal count is kept as given.
            Unit = unit ?? throw new System.ArgumentNullException(nameof(unit));
            NumberOfDecimals = numberOfDecimals;
            NutrientValueType = nutrientValueType ?? throw new System.ArgumentNullException(nameof(nutrientValueType));
        }

        public int NutrientId { get; }
        public ListUnit Unit { get; }
        public int NumberOfDecimals { get; }
        public BestmixFormulaNutrientValueType NutrientValueType { get; }
    }
}
