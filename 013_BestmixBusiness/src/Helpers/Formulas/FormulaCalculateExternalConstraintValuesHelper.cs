/*
 * Fills in a formula's external constraint values in two passes that share one constraint list and
 * one display factor. The first pass consolidates the formula's composition into rows keyed by
 * DomainKey, loads the cached ExternalConstraint list and hands both, with the composition display
 * factor, to FormulaCalculateExtraConstraintValuesHelper. The second pass builds composition and
 * nutrient unit converters, derives a base factor and a reference nutrient value, and calls the
 * same static helper again for the base values.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public sealed class FormulaCalculateExternalConstraintValuesHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaCalculateExternalConstraintValuesHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task Calculate(Formula mainFormula, Formula formula)
    {
        var helper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(_businessServices);
        List<ConsolidatedCompositionRow> consolidatedCompositionList =
            await helper.ConsolidateCompositionWithHasExtraConstraints(formula, consolidate: true);

        // ToDictionary throws on a repeated key, so the consolidation must yield one row per
        // DomainKey.
        var consolidatedCompositionDic = consolidatedCompositionList.ToDictionary(x => x.DomainKey);

        List<ExternalConstraint> externalConstraints =
            await _businessServices.DomainObjectCache.Cache<ExternalConstraint>(true);

        var formulaHelper = new FormulaHelper(_businessServices);

        // Computed once and passed to both passes, so displayed and base values are scaled by the
        // same factor.
        double applyCompositionDisplayFactor = formulaHelper.ApplyCompositionDisplayFactor(formula, formula);

        FormulaCalculateExtraConstraintValuesHelper.CalculateExternalConstraintValues(formula,
            consolidatedCompositionDic, externalConstraints, applyCompositionDisplayFactor);

        await CalculateExternalConstraintBaseValues(formula, externalConstraints, applyCompositionDisplayFactor,
            formulaHelper);
    }

    private async Task CalculateExternalConstraintBaseValues(Formula formula,
        IEnumerable<ExternalConstraint> externalConstraints, double applyCompositionDisplayFactor,
        FormulaHelper formulaHelper)
    {
        UnitConverterComposition unitConverterComposition =
            await UnitConverterFactory.BuildUnitCompositionConverter(
                _businessServices);

        UnitConverterNutrient unitConverterNutrient =
            await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

        // A null factor falls back to 1.0, which leaves values unscaled rather than failing.
        double applyCompositionBaseFactor = formulaHelper
            .ApplyFactor100(formula, formula, 1, true)
            .GetValueOrDefault(1.0);

        double referenceNutrientValue = FormulaCompositionDisplayHelper
            .ConvertReferenceValueFromBase(formula, unitConverterNutrient, 1.0)
            .GetValueOrDefault(1.0);

        // The composition converter is passed as a delegate that turns a unit-system value into
        // its base value.
        FormulaCalculateExtraConstraintValuesHelper.CalculateExternalConstraintBaseValues(formula,
        externalConstraints, applyCompositionDisplayFactor, applyCompositionBaseFactor,
            referenceNutrientValue, value => unitConverterComposition.ConvertValueFromUnitSystemToBase(value));
    }
}
