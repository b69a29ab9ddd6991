/*
 * Turns the optimizer's sensitivity results on a formula's constraints (cost per unit and the cost
 * range from/till) into display values, and fills a few other visual fields on material
 * constraints. The list entry point first visualizes batch weights, then handles each main
 * formula; formulas that are fixed or manual are skipped. For each remaining formula it processes,
 * in order, material constraints (the formula's own and those of included sub-recipes),
 * consolidated material constraints, three nutrient constraint collections and external material
 * constraints. Each kind works out a divisor for the cost unit and a multiplier for the cost
 * range, and the shared private CalculateVisualSensitivity writes the results.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Norrorel.Framework.Core;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public class FormulaDataCalculateVisualSensitivityHelper
{
    /// <summary>
    /// Shared services passed to every helper built in the constructor and to the analysis
    /// calculator factory.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly FormulaDataVisualValuesHelper _visualValuesHelper;
    private readonly FormulaDataCalculateCompositionAmountsHelper _formulaDataCalculateCompositionAmountsHelper;
    private readonly BatchWeightHelper _batchWeightHelper;


    public FormulaDataCalculateVisualSensitivityHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _visualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
        // The composition amounts helper gets the same visual values helper instance this class
        // uses, so both work with one helper.
        _formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(_businessServices, _visualValuesHelper);
        _batchWeightHelper = new BatchWeightHelper(_businessServices);
    }

    public async Task CalculateVisualSensitivity (List<FormulaData> mainFormulas, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData)
    {
        // Batch weights are visualized once for the whole list before any constraint is handled;
        // only formulas that implement IHasBatchWeight take part.
        await _batchWeightHelper.VisualizeBatchWeight(mainFormulas.OfType<IHasBatchWeight>().ToList());
        foreach (FormulaData mainFormula in mainFormulas)
        {
            await CalculateVisualSensitivity(mainFormula, formulasByTypedId, formulaRelatedData);
        }
    }

    public async Task CalculateVisualSensitivity(FormulaData mainFormula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData)
    {
        // Fixed or manual formulas get no visual sensitivity, so their visual fields keep whatever
        // values they already had.
        if (!mainFormula.IsFixed && !mainFormula.IsManual)
        {
            await CalculateVisualMaterialSensitivity(mainFormula, formulasByTypedId, formulaRelatedData, _formulaDataCalculateCompositionAmountsHelper, _visualValuesHelper);
            await CalculateVisualConsolidatedMaterialSensitivity(mainFormula, _formulaDataCalculateCompositionAmountsHelper, _visualValuesHelper);
            await CalculateVisualNutrientSensitivity(mainFormula, _visualValuesHelper);
            await CalculateVisualExternalMaterialSensitivity(mainFormula, _formulaDataCalculateCompositionAmountsHelper, _visualValuesHelper);
        }
    }

    private async Task CalculateVisualConsolidatedMaterialSensitivity(FormulaData mainFormula, FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        // Converters are fetched once per call and reused for every consolidated constraint in the
        // loop.
        var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
        foreach (var consolidatedMaterialConstraint in mainFormula.ConsolidatedMaterialConstraints)
        {

            var constraintType = consolidatedMaterialConstraint.ConstraintType;
            var factor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, mainFormula, constraintType, unitConverterComposition, unitConverterNutrient);

            // The flag is set for constraint types that are not absolute/DM; the `!` assumes
            // ApplyFactor100 returns a value when given 1.
            var factorPercentageToValue = visualValuesHelper.ApplyFactor100(mainFormula, 1f, constraintType.IsAbsOrDmConstraint() == false)!.Value;

            // Dividing by a nullable gives null when ApplyFactor100 returns null, and the next
            // line then keeps the value from the previous line. For example, if the previous line
            // gave 100 and this call turned 1/100 into 1, the result would be 1 / 1 = 1.
            var factorValueToPercentage = 1 / visualValuesHelper.ApplyFactor100(mainFormula, 1d / factorPercentageToValue, !mainFormula.HasAbsoluteComposition && mainFormula.IsPercentual);
            factorPercentageToValue = factorValueToPercentage ?? factorPercentageToValue;

            // Uses the opposite flag to the cost-unit factor: here ApplyFactor100 is told to act
            // only for absolute/DM constraint types.
            var visualFactor = visualValuesHelper.ApplyFactor100(mainFormula, 1f, constraintType.IsAbsOrDmConstraint())!.Value;

            // The cost unit is divided by factor / factorPercentageToValue, while the cost range
            // is multiplied by factor * visualFactor.
            CalculateVisualSensitivity(consolidatedMaterialConstraint, factor / factorPercentageToValue, factor * visualFactor);
        }
    }
    private static async Task CalculateVisualMaterialSensitivity(FormulaData mainFormula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        // The main formula acts as both the main formula and the formula being processed, so its
        // constraints use their own constraint types.
        await CalculateVisualMaterialSensitivityForFormula(mainFormula, mainFormula, formulaDataCalculateCompositionAmountsHelper, visualValuesHelper);
        if (mainFormula.HasIncludedRecipes)
        {
            // Looks up the material tree of this main formula, keeps only ids that are recipes,
            // and maps them to their FormulaData. Fixed or manual sub-recipes are left out, just
            // as fixed or manual main formulas are.
            var subRecipes =
                formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId).GetMaterialTypedIds()
                .Where(typedId => typedId.IsRecipe())
                .Select(typedId => formulasByTypedId.GetValueForKey(typedId))
                .Where(recipe => !recipe.IsFixed && !recipe.IsManual);
            foreach (var subRecipe in subRecipes)
            {
                await CalculateVisualMaterialSensitivityForFormula(mainFormula, subRecipe, formulaDataCalculateCompositionAmountsHelper, visualValuesHelper);

            }
        }
    }

    private static async Task CalculateVisualMaterialSensitivityForFormula(FormulaData mainFormula, FormulaData formula, FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        // Computed once per formula and used only for VisualFromValue, not for the sensitivity
        // factors.
        double applyFactor100 = visualValuesHelper.ApplyFactor100(formula, 1f, formula.HasAbsoluteComposition || !formula.IsPercentual)!.Value;
        var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
        foreach (var materialConstraint in formula.MaterialConstraints.AsEnumerable())
        {

            // Bepaal tyoe. Als het de mainformula is, zoals: formula.Model.TypedId == mainFormula.Model.TypedId, dan constraintType uit formula.

            BestmixFormulaMaterialConstraintType constraintType;
            // Typed ids are compared to tell the main formula apart from an included sub-recipe.
            if (formula.Model.TypedId == mainFormula.Model.TypedId)
            {
                constraintType = materialConstraint.ConstraintType;
            }
            else
            {
                // For a sub-recipe, the main formula may override the constraint. The key is made
                // from material type name, id, concentrate flag, the sub-recipe's domain type name
                // and id. If a matching main material constraint is found, its type wins;
                // otherwise the sub-recipe constraint's own type is used.
                var constraintDomainKey = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.Model.TypedId.DomainTypeName, formula.Id).DomainKey;
                var mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(constraintDomainKey);
                if (mainMaterialConstraint is not null)
                {
                    constraintType = mainMaterialConstraint.ConstraintType;
                }
                else
                {
                    constraintType = materialConstraint.ConstraintType;
                }
            }

            // The factor is based on both the main formula and the formula that owns the
            // constraint.
            var factor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, formula, constraintType, unitConverterComposition, unitConverterNutrient);

            var factorPercentageToValue = visualValuesHelper.ApplyFactor100(formula, 1f, constraintType.IsAbsOrDmConstraint() == false)!.Value;

            var factorValueToPercentage = 1 / visualValuesHelper.ApplyFactor100(formula, 1d / factorPercentageToValue, !formula.HasAbsoluteComposition && formula.IsPercentual);
            factorPercentageToValue = factorValueToPercentage ?? factorPercentageToValue;

            var visualFactor = visualValuesHelper.ApplyFactor100(formula, 1f, constraintType.IsAbsOrDmConstraint())!.Value;
            CalculateVisualSensitivity(materialConstraint, factor / factorPercentageToValue, factor * visualFactor);


            // Visualisatie van de opgegeven waarden
            if (materialConstraint.FromValue is null)
            {
                // Without a given from-value there is nothing to show, so the visual value is
                // cleared.
                materialConstraint.VisualFromValue = null;
            }
            else
            {
                // `factor` is reused here only after the sensitivity values have been written, so
                // this order must be kept. The type is Absolute when the formula has absolute
                // composition and Amount otherwise, no matter what the constraint's own type is.
                factor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, formula, formula.HasAbsoluteComposition ? BestmixFormulaMaterialConstraintType.Absolute : BestmixFormulaMaterialConstraintType.Amount, unitConverterComposition, unitConverterNutrient);
                visualFactor = applyFactor100;
                materialConstraint.VisualFromValue = materialConstraint.FromValue * factor * visualFactor;
            }


            // Prices are shown as they are, with no unit conversion.
            materialConstraint.VisualLowerPrice = materialConstraint.LowerPrice;
            materialConstraint.VisualUpperPrice = materialConstraint.UpperPrice;
        }
    }

    private async Task CalculateVisualNutrientSensitivity(FormulaData mainFormula, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        // One calculator, built with the formula's PerBaseForAnalysisUnit, serves all three
        // nutrient collections.
        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(mainFormula, _businessServices, mainFormula.PerBaseForAnalysisUnit);
        CalculateVisualNutrientSensitivity(mainFormula, mainFormula.NutrientConstraints, calculator, visualValuesHelper);
        CalculateVisualNutrientSensitivity(mainFormula, mainFormula.BasisNutrientConstraints, calculator, visualValuesHelper);
        CalculateVisualNutrientSensitivity(mainFormula, mainFormula.ConcentrateNutrientConstraints, calculator, visualValuesHelper);
    }

    private static void CalculateVisualNutrientSensitivity(FormulaData mainFormula, NutrientConstraintCollection nutrientConstraints, AnalysisCalculator calculator, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        // Depends only on the formula, so it is computed once per collection rather than once per
        // constraint.
        var factorPercentageToValue = visualValuesHelper.ApplyFactor100(mainFormula, 1f, mainFormula.HasAbsoluteComposition || !mainFormula.IsPercentual)!.Value;
        foreach (var nutrientConstraint in nutrientConstraints.AsEnumerable())
        {
            // Converting 1 gives the display factor per unit for this nutrient and constraint
            // type; a null conversion becomes 0 through GetValueOrDefault.
            var factor = calculator.ConvertValueToDisplayValue(1f, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName).GetValueOrDefault();
            // Unlike the material kinds, the ranges use the conversion factor alone, with no
            // ApplyFactor100 factor.
            CalculateVisualSensitivity(nutrientConstraint, factor / factorPercentageToValue, factor);
        }
    }

    private async Task CalculateVisualExternalMaterialSensitivity(FormulaData mainFormula, FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper, FormulaDataVisualValuesHelper visualValuesHelper)
    {
        var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
        foreach (var externalMaterialConstraint in mainFormula.ExternalMaterialConstraints.AsEnumerable())
        {
            var constraintType = externalMaterialConstraint.ConstraintType;
            string constraintTypeName = externalMaterialConstraint.ExtraConstraintTypeName;

            // This overload also takes the extra constraint type name, which decides the Ratio and
            // Sum cases below.
            var factor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, mainFormula, constraintTypeName, constraintType, unitConverterComposition, unitConverterNutrient);

            // A Ratio constraint always sets the flag, whatever its absolute/DM type.
            var factorPercentageToValue = visualValuesHelper.ApplyFactor100(mainFormula, 1f, constraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name || constraintType.IsAbsOrDmConstraint() == false)!.Value;

            var factorValueToPercentage = 1 / visualValuesHelper.ApplyFactor100(mainFormula, 1d / factorPercentageToValue, !mainFormula.HasAbsoluteComposition && mainFormula.IsPercentual);
            factorPercentageToValue = factorValueToPercentage ?? factorPercentageToValue;

            // Only Sum constraints get an ApplyFactor100 range factor; every other external type
            // uses 1.
            var visualFactor = constraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name ? visualValuesHelper.ApplyFactor100(mainFormula, 1f, constraintType.IsAbsOrDmConstraint())!.Value : 1f;

            CalculateVisualSensitivity(externalMaterialConstraint, factor / factorPercentageToValue, factor * visualFactor);
        }
    }
    /// <summary>
    /// Writes all three visual sensitivity fields. For example, CostUnit 2 with factorCostUnit 0.5
    /// gives 4, and CostFrom 3 with factorRanges 10 gives 30.
    /// </summary>
    private static void CalculateVisualSensitivity(IHasRestrictionSensitivity constraint, double factorCostUnit, double factorRanges)
    {
        constraint.VisualCostUnit = constraint.CostUnit / factorCostUnit;

        constraint.VisualCostFrom = constraint.CostFrom * factorRanges;


        constraint.VisualCostTill = constraint.CostTill * factorRanges;
    }
}
