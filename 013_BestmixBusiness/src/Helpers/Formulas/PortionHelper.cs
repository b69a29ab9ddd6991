/*
 * Finds a portion's weight in a requested unit from one of three sources: the formula's total net
 * weight, a quantity derived from the reference nutrient, or the portion's own weight and unit.
 * The first two start in the working data set's composition unit. All three pass through
 * ConvertFromUnitToUnit, which builds a converter for the working data set's unit system and uses
 * the formula density only to convert volume to weight.
 */
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Formulas;

public static class PortionHelper
{
    public static async Task<double?> GetPortionWeight(IBestmixSharedBusinessServices sharedBusinessServices, Portion portion, Formula formula, ListUnit targetUnit)
    {
        var wds = new WorkingDataSet(sharedBusinessServices.Context);
        // Checked first, so total weight wins when both flags are set.
        if (portion.UseTotalWeight)
        {
            var totalNetWeight = GetFormulaTotalNetWeight(sharedBusinessServices, formula);
            return await ConvertFromUnitToUnit(sharedBusinessServices, totalNetWeight, formula.Density, wds.UnitSystem.CompositionUnit, targetUnit);
        }

        if (portion.UseQuantityOfReferenceNutrient)
        {
            // Without an analysis row for the reference nutrient no quantity can be derived, so
            // the result is null.
            var referenceNutrient = formula.Analysis.FirstOrDefault(x => x.NutrientId == formula.ReferenceNutrientId);
            if (referenceNutrient == null)
            {
                return null;
            }

            // Fills in the row's unit system from the formula when it has none; this changes the
            // row itself.
            referenceNutrient.UnitSystemId ??= formula.UnitSystemId;
            if (formula.VisualReferenceNutrientValue is null)
            {
                // The visual reference value is computed only when missing.
                await new ReferenceNutrientHelper(sharedBusinessServices).VisualizeReferenceNutrientValue([formula]);
            }

            var totalNetWeight = GetFormulaTotalNetWeight(sharedBusinessServices, formula);

            // Scales the net weight by the ratio of the visual value to the stored value in base
            // weight units. Example: net 1000, stored 50 with factor 1 and visual 10 give 200. Any
            // null operand makes the result null.
            var referenceNutrientQuantity = (totalNetWeight / (referenceNutrient.PersistedValue * referenceNutrient.NutrientDisplayFormatter.WeightBaseUnit.Factor)) * formula.VisualReferenceNutrientValue;
            return await ConvertFromUnitToUnit(sharedBusinessServices, referenceNutrientQuantity, formula.Density, wds.UnitSystem.CompositionUnit, targetUnit);
        }

        return await ConvertFromUnitToUnit(sharedBusinessServices, portion.PortionWeight, formula.Density, portion.Unit, targetUnit);
    }

    private static double? GetFormulaTotalNetWeight(IBestmixSharedBusinessServices sharedBusinessServices, Formula formula)
    {
        var formulaHelper = new FormulaHelper(sharedBusinessServices);
        var calculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(sharedBusinessServices, formulaHelper);
        // The absolute total divided by the evaporation factor, giving the weight after
        // evaporation.
        return calculateCompositionAmountsHelper.CalculateVisualAmountAbsoluteTotal(formula, BestmixAnalysisSet.Total) / formula.EvaporationFactor;
    }
    
    private static async Task<double?> ConvertFromUnitToUnit(
        IBestmixSharedBusinessServices sharedBusinessServices,
        double? value,
        double? density,
        ListUnit fromUnit,
        ListUnit toUnit)
    {
        var unitConverter = await UnitConverterFactory.BuildUnitNutrientConverter(sharedBusinessServices, new WorkingDataSet(sharedBusinessServices.Context).UnitSystemId.GetValueOrDefault());
            
        // Only volume to weight needs density, and a null density gives null instead of a
        // conversion. Every other pair goes through the general conversion without density.
        if (fromUnit.UnitType.Name == BestmixUnitType.VolumeUnit.Name && toUnit.UnitType.Name == BestmixUnitType.WeightUnit.Name)
        {
            return density is null
                ? null
                : unitConverter.ConvertFromVolumeUnitToWeightUnit(value, fromUnit.Id, toUnit.Id, density.Value);
        }

        return unitConverter.ConvertFromUnitToUnit(value, fromUnit.Id, toUnit.Id, null);
    }
}
