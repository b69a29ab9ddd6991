/*
 * Works out the numeric factors used to show formula compositions and material constraint values
 * in the user's units. A display factor is the batch weight when the composition is shown on batch
 * weight, and 100 otherwise. ApplyFactor100 multiplies a value by 100 when the formula's flag asks
 * for it. The MaterialConstraintFactor overloads choose between a reference-nutrient conversion, a
 * composition-unit conversion and the display factor, depending on the constraint type. The
 * WithFactor100 overloads then pass that factor through ApplyFactor100. The only state is what the
 * formulas and converters passed in carry.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Bestmix.Business.Helpers;

public static class FormulaCompositionDisplayHelper
{
    /// <summary>
    /// True only when the formula's own override names the batch-weight display type, so a null
    /// override counts as not on batch weight.
    /// </summary>
    public static bool IsOnBatchWeight(Formula formula)
    {
        return formula.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
    }

    /// <summary>
    /// When the main formula is shown on batch weight, the batch weight of the main formula is used
    /// if it has a batch weight override. Otherwise the batch weight of the given formula is used,
    /// and null yields 0. In every other display mode the result is a flat 100.
    /// </summary>
    public static double ApplyCompositionDisplayFactor(Formula mainFormula, Formula formula)
    {
        if (IsOnBatchWeight(mainFormula))
        {
            IHasBatchWeightOverride itemWithBatchWeight = mainFormula;
            if (itemWithBatchWeight != null)
            {
                if (itemWithBatchWeight.BatchWeightOverride.HasValue)
                    formula = mainFormula;
            }
            return formula.VisualBatchWeight.GetValueOrDefault();
        }
        return 100;
    }

    /// <summary>
    /// Decides by the working data set's display type rather than a formula override. A null
    /// converted batch weight yields 0, so this never returns null despite its type.
    /// </summary>
    public static double? ApplyCompositionDisplayFactor(ListProduct product, UnitConverterComposition compositionConverter, WorkingDataSet workingDataSet)
    {
        if (workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name)
            return compositionConverter.ConvertValueFromBaseToUnitSystem(product.BatchWeight).GetValueOrDefault();
        return 100;
    }
    public static double? ApplyCompositionDisplayFactor(ListRecipe recipe, UnitConverterComposition compositionConverter, WorkingDataSet workingDataSet)
    {
        if (workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name)
            return compositionConverter.ConvertValueFromBaseToUnitSystem(recipe.BatchWeight).GetValueOrDefault();
        return 100;
    }

    /// <summary>
    /// Concentrate formulas follow the main formula's flag instead of their own. A null amount
    /// passes through unchanged. With the flag set, 0.25 becomes 25.
    /// </summary>
    [return: NotNullIfNotNullAttribute(nameof(visualAmount))]
    public static double? ApplyFactor100(Formula mainFormula, Formula formula, double? visualAmount, bool apply = true)
    {
        bool shouldApply = formula.IsConcentrate ? mainFormula.ApplyFactor100ToComposition : formula.ApplyFactor100ToComposition;
        if (apply && visualAmount.HasValue && shouldApply)
            visualAmount = visualAmount * 100;
        return visualAmount;
    }

    public static double MaterialConstraintFactor(Formula mainFormula, Formula formula, BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        // The flag and the display factor are wrapped in lambdas, so they are only computed on the
        // branch that needs them.
        return MaterialConstraintFactor(bestmixFormulaMaterialConstraintType, convertReferenceValueFromBase, () => formula.IsPercentual, () => ApplyCompositionDisplayFactor(mainFormula, formula), unitConverterComposition);
    }
    /// <summary>
    /// AbsoluteRef and AbsoluteRecipe are tested before the general absolute check, so they get
    /// their own handling. Each `.Value` throws if the converter returns null.
    /// </summary>
    public static double MaterialConstraintFactor(BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, Func<bool> isPercentual, Func<double> applyCompositionDisplayFactor, UnitConverterComposition unitConverterComposition)
    {
        if (bestmixFormulaMaterialConstraintType == BestmixFormulaMaterialConstraintType.AbsoluteRef)
            return convertReferenceValueFromBase(1).Value;
        else if (bestmixFormulaMaterialConstraintType == BestmixFormulaMaterialConstraintType.AbsoluteRecipe)
        {
            // A percentual formula converts 100 base units and any other converts 1, so the factor
            // follows the formula's own scale.
            if (isPercentual())
                return unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value;
            else
                return unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
        }
        else if (bestmixFormulaMaterialConstraintType.IsAbsoluteConstraint())
            return unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
        else if (bestmixFormulaMaterialConstraintType.IsMainConstraint())
            return applyCompositionDisplayFactor();
        else
            return applyCompositionDisplayFactor();
    }

    /// <summary>
    /// Same choice as the plain constraint-type overload, but this consolidated type has no
    /// AbsoluteRecipe branch.
    /// </summary>
    public static double MaterialConstraintFactor(BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, Func<bool> isPercentual, Func<double> applyCompositionDisplayFactor, UnitConverterComposition unitConverterComposition)
    {
        if (bestmixFormulaMaterialConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef)
            return convertReferenceValueFromBase(1).Value;
        else if (bestmixFormulaMaterialConstraintType.IsAbsoluteConstraint())
            return unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
        else if (bestmixFormulaMaterialConstraintType.IsMainConstraint())
            return applyCompositionDisplayFactor();
        else
            return applyCompositionDisplayFactor();
    }
    /// <summary>
    /// Formula-based variant for consolidated types: every non-absolute type falls through to the
    /// display factor, which is computed directly.
    /// </summary>
    public static double MaterialConstraintFactor(Formula mainFormula, Formula formula, BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaConsolidatedMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        if (bestmixFormulaConsolidatedMaterialConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef)
            return convertReferenceValueFromBase(1).Value;
        else if (bestmixFormulaConsolidatedMaterialConstraintType.IsAbsoluteConstraint())
            return unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
        else
            return ApplyCompositionDisplayFactor(mainFormula, formula);
    }
    public static double MaterialConstraintFactor(Formula mainFormula, Formula formula, string extraConstraintTypeName, BestmixFormulaExtraMaterialConstraintType bestmixFormulaExtraMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        // Nutrient contributions always use 100. Extra types that are neither the internal nor the
        // external sum use 1. Only sum types go on to the absolute-ref, absolute and
        // display-factor choice below.
        if (BestmixInternalMaterialConstraintType.IsNutrientContribution(extraConstraintTypeName))
            return 100;
        else if (!BestmixInternalMaterialConstraintType.IsSum(extraConstraintTypeName) && extraConstraintTypeName != BestmixExternalMaterialConstraintType.Sum.Name)
            return 1;
        else if (bestmixFormulaExtraMaterialConstraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef)
            return convertReferenceValueFromBase(1).Value;
        else if (bestmixFormulaExtraMaterialConstraintType.IsAbsoluteConstraint())
            return unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
        else
            return ApplyCompositionDisplayFactor(mainFormula, formula);
    }
    public static double MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, BestmixFormulaMaterialConstraintType constraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        // The factor comes from the constraint-type overload, and the main formula is passed twice
        // to ApplyFactor100. That way only its flag decides, whatever the child formula says.
        double result = MaterialConstraintFactor(mainFormula, formula, constraintType, convertReferenceValueFromBase, unitConverterComposition);
        // Factor 100 applies only to absolute or dry-matter constraints. For example, an absolute
        // factor of 1 with the flag set becomes 100.
        result = ApplyFactor100(mainFormula, mainFormula, result, constraintType.IsAbsOrDmConstraint()).Value;
        return result;
    }
    public static double MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaConsolidatedMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        double result = MaterialConstraintFactor(mainFormula, formula, bestmixFormulaConsolidatedMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
        result = ApplyFactor100(mainFormula, mainFormula, result, bestmixFormulaConsolidatedMaterialConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1);
        return result;
    }
    public static double? MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, string extraConstraintTypeName, BestmixFormulaExtraMaterialConstraintType bestmixFormulaExtraMaterialConstraintType, Func<double?, double?> convertReferenceValueFromBase, UnitConverterComposition unitConverterComposition)
    {
        double result = MaterialConstraintFactor(mainFormula, formula, extraConstraintTypeName, bestmixFormulaExtraMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
        // Only the external Sum name gets factor 100. The internal sum keeps the unscaled factor.
        if (extraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            result = ApplyFactor100(mainFormula, mainFormula, result, bestmixFormulaExtraMaterialConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1);
        return result;
    }

    public static double? MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, BestmixFormulaMaterialConstraintType constraintType, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        // Builds the reference-value converter from the nutrient converter, bound to the main
        // formula's reference nutrient.
        return MaterialConstraintFactorWithFactor100(mainFormula, formula, constraintType, value => ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value), unitConverterComposition);
    }
    public static double? MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaConsolidatedMaterialConstraintType, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        return MaterialConstraintFactorWithFactor100(mainFormula, formula, bestmixFormulaConsolidatedMaterialConstraintType, value => ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value), unitConverterComposition);
    }
    public static double? MaterialConstraintFactorWithFactor100(Formula mainFormula, Formula formula, string extraConstraintTypeName, BestmixFormulaExtraMaterialConstraintType bestmixFormulaExtraMaterialConstraintType, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        // Repeats the Func-based extra overload inline, with the reference converter built from
        // the nutrient converter.
        double result = MaterialConstraintFactor(mainFormula, formula, extraConstraintTypeName, bestmixFormulaExtraMaterialConstraintType, value => ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value), unitConverterComposition);
        if (extraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            result = ApplyFactor100(mainFormula, mainFormula, result, bestmixFormulaExtraMaterialConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1);
        return result;
    }
    /// <summary>
    /// Absolute compositions use the absolute nutrient conversion and all others use the
    /// weight-based one. The third argument carries the inverse of HasAbsoluteComposition.
    /// </summary>
    public static double? ConvertReferenceValueFromBase(Formula mainFormula, UnitConverterNutrient unitConverterNutrient, double? value)
    {
        Func<double?, int, bool, double?> converter;
        if (mainFormula.HasAbsoluteComposition)
            converter = unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute;
        else
            converter = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase;
        // Without a reference nutrient the result is 1 whatever the value, so AbsoluteRef factors
        // fall back to 1.
        if (mainFormula.ReferenceNutrientId.HasValue)
            return converter(value, mainFormula.ReferenceNutrientId.Value, !mainFormula.HasAbsoluteComposition);
        else
            return 1;
    }
    /// <summary>
    /// Always uses the weight-based conversion for the given nutrient. Only the
    /// absolute-composition flag of the main formula is consulted.
    /// </summary>
    public static double? ConvertNutrientValueFromBase(Formula mainFormula, int nutrientId, UnitConverterNutrient unitConverterNutrient, double? value)
    {
        return unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(value, nutrientId, !mainFormula.HasAbsoluteComposition);
    }
}
