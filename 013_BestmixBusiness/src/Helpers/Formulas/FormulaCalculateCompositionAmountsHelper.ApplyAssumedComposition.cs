/*
 * Sets a display quantity on each composition value of a non-percentual formula. It first reads
 * the settings and the display factor for the whole formula. Then each value with an absolute
 * amount is converted either through its quantity unit or through one of its material's measures.
 * For a measure, the material is an ingredient from the formula cache or a sub-formula, and the
 * conversion also uses that material's density.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        public async Task ApplyCompositionValuesAndAssumedCompositionToIngredients(Formula mainFormula)
        {
            int? systemNutrientDensityId = _businessServices.ApplicationSettings.SystemNutrientDensityId;
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            // Computed once for the main formula and passed unchanged to every conversion in the
            // loop.
            var visualAmountFactor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1, true);

            foreach (var compositionValue in mainFormula.Composition)
            {
                // The quantity unit takes precedence when a value has both a unit and a measure.
                // Percentual formulas, and values with no unit, no measure or no absolute amount,
                // keep their current VisualQuantity.
                if (!mainFormula.IsPercentual && compositionValue.QuantityUnitId != null && compositionValue.AmountAbsolute != null)
                {
                    var recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(_businessServices);
                    compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForQuantityUnit(
                             compositionValue.VisualAmountAbsoluteMain,
                             compositionValue.QuantityUnitId,
                             visualAmountFactor);
                }
                else if (!mainFormula.IsPercentual && compositionValue.MeasureId != null && compositionValue.AmountAbsolute != null)
                {
                    var recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(_businessServices);
                    // Ingredients are looked up by id in the formula cache. Any other material id
                    // is resolved as a sub-formula of the main formula.
                    IHasMeasures material = compositionValue.MaterialTypedId.IsIngredient()
                        ? mainFormula.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(compositionValue.MaterialTypedId.Id)
                        : mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    var materialDensity = await FormulaDensityHelper.GetMaterialDensityForFormula(
                        _businessServices,
                        mainFormula,
                        material,
                        systemNutrientDensityId,
                        null);
                    // First throws if the material has no measure with the value's MeasureId, so
                    // the measure must exist on that material.
                    var measure = material.MeasureValues.First(m => m.MeasureId == compositionValue.MeasureId);
                    compositionValue.VisualQuantity = await recipeMaterialQuantityHelper.CalculateVisualQuantityForMeasure(
                        compositionValue.VisualAmountAbsoluteMain,
                        measure,
                        materialDensity,
                        visualAmountFactor);
                }
            }
        }
    }
}
