/*
 * Computes a formula's dry matter and its main reference value, loading the composition nutrient
 * values and passing them to GetDryMatterAndReferenceMain. When the formula has a valid reference
 * nutrient and the value is non-zero, the value is rescaled. For an absolute composition it goes
 * through two unit converters, and otherwise it is divided by a composition factor.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;
using FormulaDataDomain = Bestmix.Domain.Dtos.Multiblend.FormulaData;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
    /// <summary>
    /// This function provide the dry matter and the currect main formula reference value (absoulute or relative)
    /// </summary>
    /// <param name="materialTypedId">required for checking if the materialis included in the formula</param>
    public async Task<(double DryMatter, double MainReferenceValue)> GetDryMatterAndReference(FormulaDataDomain mainFormula, NorrorelTypedId formulaTypedId, NorrorelTypedId materialTypedId)
    {
        var analysisValues = await GetCompositionNutrientValues(mainFormula, formulaTypedId);
        (double DryMatter, double MainReferenceValue) = await GetDryMatterAndReferenceMain(mainFormula, formulaTypedId, materialTypedId, analysisValues);
        // A zero reference value is returned as is, without loading any converter.
        if (mainFormula.HasValidReferenceNutrientAndValue && MainReferenceValue != 0)
        {
            if (mainFormula.HasAbsoluteComposition)
            {
                // The composition converter first brings the value into base units, because the
                // nutrient conversion below takes a base value.
                MainReferenceValue = (await _visualValuesHelper.GetUnitConverterComposition())
                    .ConvertValueFromUnitSystemToBase(MainReferenceValue)!.Value;

                var unitConverterNutrient = await _visualValuesHelper.GetUnitConverterNutrient();
                MainReferenceValue = FormulaDataCalculateCompositionAmountsHelper
                        .ConvertReferenceValueFromBase(mainFormula, MainReferenceValue, unitConverterNutrient)!.Value;
            }
            else
            {
                // For a relative composition, a factor of 100 turns 50 into 0.5.
                MainReferenceValue /= FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
            }
        }

        // Dry matter comes straight from the main routine and is never converted here.
        return (DryMatter, MainReferenceValue);
    }
}
