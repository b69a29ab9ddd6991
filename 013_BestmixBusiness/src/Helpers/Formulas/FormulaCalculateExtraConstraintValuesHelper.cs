/*
 * Computes display amounts for a formula's extra constraints from its composition rows, and writes
 * every result back onto the constraint objects passed in. CalculateExternalConstraintValues fills
 * the Visual* fields of external constraints, and CalculateExternalConstraintBaseValues then reads
 * those fields to build the formula's ExternalMaterialValues, so the first must run before the
 * second. The internal entry points run three passes: factor-weighted sums, counts of ingredients
 * in use, and nutrient contribution percentages. Most sums go through CalculateTotalAmount, which
 * adds into a nullable seven-slot array whose indexes map to absolute, DM, Ref, percentage,
 * percentage DM, percentage Ref and percentage concentrate amounts.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Stateless helper: every method works only on its arguments and mutates the constraint, value and
/// analysis objects it is given.
/// </summary>
public static class FormulaCalculateExtraConstraintValuesHelper
{
    /// <summary>
    /// Only external constraints whose Id also appears in formula.ExternalMaterialConstraints are
    /// processed, through a LINQ Join on Id. Combination constraints only get an ingredient count.
    /// Every other type gets seven quotients of numerator sums over denominator sums.
    /// </summary>
    public static void CalculateExternalConstraintValues(
        Formula formula,
        Dictionary<string, ConsolidatedCompositionRow> consolidatedCompositionDic,
        IEnumerable<ExternalConstraint> externalConstraints,
        double applyCompositionDisplayFactor)
    {
        var formulaExternalMaterialConstraintDic = formula.ExternalMaterialConstraints;
        // Concentrate rows are also summed when the formula is either formulated as a concentrate
        // or is a concentrate itself.
        var calculateConcentrateValues = formula.FormulateAsConcentrate || formula.IsConcentrate;

        // Inner join the external constraints asked to be calculated with the external material constraints of the formula
        foreach (var (externalConstraint, externalMaterialConstraint) in externalConstraints.Join(formulaExternalMaterialConstraintDic, x => x.Id, x => x.Id,
                     (externalConstraint, externalMaterialConstraint) => (externalConstraint, externalMaterialConstraint)))
        {
            // Combination constraints get no Visual* amounts here, only IngredientsUsed.
            if (externalConstraint.DomainSubTypeName == BestmixExternalMaterialConstraintType.Comb.Name)
            {
                // The formula is passed on so the combination count can check
                // FormulateAsConcentrate and fall back to concentrate rows.
                CalculateExternalConstraintCombinationValues(formula, consolidatedCompositionDic, externalMaterialConstraint, externalConstraint, applyCompositionDisplayFactor);
            }
            else
            {
                // Calculate the amounts from the numerator and denominator constraint values
                var numeratorAmounts = CalculateValueConstraint(externalConstraint.Constraints.NumeratorConstraints, consolidatedCompositionDic, calculateConcentrateValues);
                // For non-ratio types the denominator is all ones, so each visual amount is just
                // the numerator sum. A null numerator slot still gives null through
                // CalculateAmount.
                var denominatorAmounts = externalConstraint.ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio
                    ? CalculateValueConstraint(externalConstraint.Constraints.DenominatorConstraints, consolidatedCompositionDic, calculateConcentrateValues)
                    : [1, 1, 1, 1, 1, 1, 1];

                // Calculate the division of the numerator over the denominator amounts
                externalMaterialConstraint.VisualAmountAbsolute = CalculateAmount(numeratorAmounts[0], denominatorAmounts[0]);
                // Each index pairs the same kind of amount on both sides. For example, a DM
                // numerator of 12 over a DM denominator of 4 gives 3.
                externalMaterialConstraint.VisualAmountAbsoluteDM = CalculateAmount(numeratorAmounts[1], denominatorAmounts[1]);
                // Index 2 holds the Ref amounts summed by CalculateTotalAmounts.
                externalMaterialConstraint.VisualAmountAbsoluteRef = CalculateAmount(numeratorAmounts[2], denominatorAmounts[2]);
                // Indexes 3 to 6 hold the percentage-based sums, in the same order
                // CalculateTotalAmounts writes them.
                externalMaterialConstraint.VisualAmountPercentage = CalculateAmount(numeratorAmounts[3], denominatorAmounts[3]);
                // Percentage on dry matter: index 4 on both sides.
                externalMaterialConstraint.VisualAmountPercentageDM = CalculateAmount(numeratorAmounts[4], denominatorAmounts[4]);
                // Reference percentage: index 5 on both sides.
                externalMaterialConstraint.VisualAmountPercentageRef = CalculateAmount(numeratorAmounts[5], denominatorAmounts[5]);
                // Concentrate percentage: index 6, which only gets values when composition rows
                // carry VisualAmountPercentageConcentrate.
                externalMaterialConstraint.VisualAmountPercentageConcentrate = CalculateAmount(numeratorAmounts[6], denominatorAmounts[6]);
            }
        }
    }

    /// <summary>
    /// Calculates the base-unit values from the visual (UnitSystem) values.
    /// Assumes that the <see cref="ExternalMaterialConstraint"/> model already contains the visual values,
    /// which were calculated before by <see cref="CalculateExternalConstraintValues"/>.
    /// </summary>
    public static void CalculateExternalConstraintBaseValues(
        Formula formula,
        IEnumerable<ExternalConstraint> externalConstraints,
        double applyCompositionDisplayFactor,
        double factor100,
        double referenceNutrientFactor,
        Func<double?, double?> convertValueFromUnitSystemToBase)
    {
        // ToDictionary throws ArgumentException if two external constraints share an Id.
        var externalConstraintDic = externalConstraints.ToDictionary(x => x.Id);

        // Inner join the external constraints asked to be calculated with the external material constraints of the formula
        foreach (var externalMaterialConstraint in formula.ExternalMaterialConstraints.Where(x => x.HasValue))
        {
            // Formula constraints without a matching requested external constraint are skipped and
            // keep their existing value entries.
            if (externalConstraintDic.TryGetValue(externalMaterialConstraint.Id, out var externalConstraint))
            {
                // Looks up an existing value by constraint Id. When none is returned, a new one is
                // created and added, so each processed constraint ends up with exactly one value
                // to overwrite.
                var externalMaterialValue = formula.ExternalMaterialValues.Find(externalMaterialConstraint.Id);

                if (externalMaterialValue == null)
                {
                    externalMaterialValue = new ExternalMaterialValue { Id = externalMaterialConstraint.Id };
                    formula.ExternalMaterialValues.Add(externalMaterialValue);
                }

                // Ratio values are copied unchanged, with no unit conversion and no division by
                // any factor.
                if (externalConstraint.ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio)
                {
                    // All eight fields are overwritten, including with nulls.
                    externalMaterialValue.AmountAbsolute = externalMaterialConstraint.VisualAmountAbsolute;
                    externalMaterialValue.AmountAbsoluteDM = externalMaterialConstraint.VisualAmountAbsoluteDM;
                    externalMaterialValue.AmountAbsoluteRef = externalMaterialConstraint.VisualAmountAbsoluteRef;
                    externalMaterialValue.AmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
                    externalMaterialValue.AmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM;
                    externalMaterialValue.AmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef;
                    externalMaterialValue.AmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate;
                    // AllocatedQuantity is copied unchanged too, while the non-ratio branch
                    // converts it and divides it by factor100.
                    externalMaterialValue.AllocatedQuantity = externalMaterialConstraint.VisualAllocatedQuantity;
                }
                else
                {
                    // Calculate the division over the factor 
                    externalMaterialValue.AmountAbsolute = factor100 == 0d ? null : convertValueFromUnitSystemToBase(externalMaterialConstraint.VisualAmountAbsolute) / factor100;
                    // When factor100 is zero the result is null instead of a division. Otherwise a
                    // null from the conversion stays null through lifted division. If the
                    // conversion returns 250 and factor100 is 100, the stored value is 2.5.
                    externalMaterialValue.AmountAbsoluteDM = factor100 == 0d ? null : convertValueFromUnitSystemToBase(externalMaterialConstraint.VisualAmountAbsoluteDM) / factor100;
                    // Ref amounts skip unit conversion and are divided by referenceNutrientFactor.
                    // They become null when either the visual value is null or the factor is zero.
                    externalMaterialValue.AmountAbsoluteRef = externalMaterialConstraint.VisualAmountAbsoluteRef == null || referenceNutrientFactor == 0d ? null : externalMaterialConstraint.VisualAmountAbsoluteRef / referenceNutrientFactor;
                    // Percentages are divided by the display factor. With a factor of 100, a
                    // visual 12.5 becomes 0.125. A zero factor gives null.
                    externalMaterialValue.AmountPercentage = externalMaterialConstraint.VisualAmountPercentage == null || applyCompositionDisplayFactor == 0d ? null : externalMaterialConstraint.VisualAmountPercentage / applyCompositionDisplayFactor;
                    // Same division by the display factor, for percentage on dry matter.
                    externalMaterialValue.AmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM == null || applyCompositionDisplayFactor == 0d ? null : externalMaterialConstraint.VisualAmountPercentageDM / applyCompositionDisplayFactor;
                    // Same division by the display factor, for the reference percentage.
                    externalMaterialValue.AmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef == null || applyCompositionDisplayFactor == 0d ? null : externalMaterialConstraint.VisualAmountPercentageRef / applyCompositionDisplayFactor;
                    // Same division by the display factor, for the concentrate percentage.
                    externalMaterialValue.AmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate == null || applyCompositionDisplayFactor == 0d ? null : externalMaterialConstraint.VisualAmountPercentageConcentrate / applyCompositionDisplayFactor;
                    // Allocated quantity follows the same convert-then-divide rule as the absolute
                    // amounts.
                    externalMaterialValue.AllocatedQuantity = factor100 == 0d ? null : convertValueFromUnitSystemToBase(externalMaterialConstraint.VisualAllocatedQuantity) / factor100;
                }

                // A count of zero is stored as null, so only a positive count appears in the
                // value.
                externalMaterialValue.IngredientsUsed = externalMaterialConstraint.IngredientsUsed != 0 ? externalMaterialConstraint.IngredientsUsed : null;
            }
        }
    }

    /// <summary>
    /// Counts how many numerator ingredients have a composition percentage that is effectively
    /// above zero, and stores the count on the combination constraint.
    /// </summary>
    private static void CalculateExternalConstraintCombinationValues(
        Formula formula,
        Dictionary<string, ConsolidatedCompositionRow> consolidatedComposition,
        ExternalMaterialConstraint externalMaterialCombinationConstraint,
        ExternalConstraint externalConstraint,
        double applyCompositionDisplayFactor)
    {
        // The counting test is (amount − roundingFactor) > −1e-8, so amounts at or just below the
        // rounding step are treated as zero.
        const double isZeroRoundingFactor = -0.00000001d; // Round extremely small numbers to zero

        // It already has been checked in the UI that visual amounts are not entered for this type (the corresponding fields are disabled)
        // Therefore the VisualAmountPercentage is used to calculate the Values, because there could have been constraints set in the ingredient specifications
        var roundingFactor = 0.00001 * applyCompositionDisplayFactor; // The same rounding value as when rounding the percentage in the composition grid row
        // The count starts at zero and is always written, even if no ingredient qualifies.
        var ingredientsUsed = 0;

        // Only numerator constraints take part; denominators are not used for combinations.
        foreach (var extraConstraintValue in externalConstraint.Constraints.NumeratorConstraints)
        {
            // Entries with factor zero are left out of the count entirely.
            if (extraConstraintValue.Factor != 0d)
            {
                // Check if...
                // ... the composition value is available and
                // ... the composition value is greater than 0 (ignore ingredients that have been set to 0% - special cases like override materials)
                double? visualAmount = null;

                // The null-conditional access leaves visualAmount null when no row comes back for
                // the key.
                visualAmount = consolidatedComposition.GetValueForKey(extraConstraintValue.DomainKey)?.VisualAmountPercentage;
                // For concentrate formulations, an absent or effectively zero normal row falls
                // back to the matching concentrate row. Rows are not added together here.
                if (formula.FormulateAsConcentrate && (visualAmount == null || visualAmount - roundingFactor <= isZeroRoundingFactor))
                {
                    // Try to get the concentrate value
                    var concentrateExtraConstraintValue = new ExtraConstraintValue(extraConstraintValue.MaterialTypeName, extraConstraintValue.Id, true);
                    // The same material type and Id with the concentrate flag set gives the key of
                    // the concentrate row.
                    var concentrateValue = concentrateExtraConstraintValue.DomainKey;
                    visualAmount = consolidatedComposition.GetValueForKey(concentrateValue)?.VisualAmountPercentage;
                }

                // A null amount makes the lifted comparison false, so missing rows are not
                // counted. With a display factor of 100 the rounding step is 0.001: 0.0005 is not
                // counted, while 0.002 is.
                if (visualAmount - roundingFactor > isZeroRoundingFactor)
                {
                    ingredientsUsed++;
                }
            }
        }

        // The count replaces any previous IngredientsUsed value.
        externalMaterialCombinationConstraint.IngredientsUsed = ingredientsUsed;
    }

    /// <summary>
    /// Returns null when either side is null, and 0 instead of a division when the denominator is
    /// zero. For example, (12, 4) gives 3, (12, 0) gives 0, and (null, 4) gives null.
    /// </summary>
    private static double? CalculateAmount(double? numeratorValue, double? denominatorValue)
    {
        if (numeratorValue != null && denominatorValue != null)
        {
            return denominatorValue == 0d ? 0d : numeratorValue / denominatorValue;
        }

        return null;
    }


    /// <summary>
    /// Builds the seven-slot sums for one side of a ratio. Each entry's Id is looked up as an
    /// Ingredient key, with the concentrate variant added when requested.
    /// </summary>
    private static double?[] CalculateValueConstraint(ExtraConstraintValueCollection externalConstraintValueCollection, Dictionary<string, ConsolidatedCompositionRow> consolidatedCompositionDic, bool formulateAsConcentrate)
    {
        // Slots start as null and stay null unless some row supplies a non-null amount for that
        // index.
        var visualAmount = new double?[7];

        foreach (var extraConstraintValue in externalConstraintValueCollection)
        {
            // Try to translate the MaterialTypeName + ForeignId to an actual consolidated composition row
            // The composition key is a concatenation of the MaterialTypeName (ingredient type as a product or a submix) and it's corresponding Id
            var materialValue = new ExtraConstraintValue(BestmixDomainType.Ingredient.Name, extraConstraintValue.Id, false);
            // The key is always built with the Ingredient type name and the entry's Id, whatever
            // material type the entry itself has.
            var consolidatedCompositionRow = consolidatedCompositionDic.GetValueForKey(materialValue.DomainKey);

            if (consolidatedCompositionRow != null)
            {
                // The entry's factor weights each of the row's seven amounts before they are added
                // to the running sums.
                CalculateTotalAmounts(consolidatedCompositionRow, extraConstraintValue, visualAmount);
            }

            // Unlike the combination count, the normal row and the concentrate row are both added
            // into the same slots when both exist.
            if (formulateAsConcentrate)
            {
                consolidatedCompositionRow = consolidatedCompositionDic.GetValueForKey(new ExtraConstraintValue(BestmixDomainType.Ingredient.Name, extraConstraintValue.Id, true).DomainKey);

                if (consolidatedCompositionRow != null)
                {
                    CalculateTotalAmounts(consolidatedCompositionRow, extraConstraintValue, visualAmount);
                }
            }
        }

        // The array is returned to the caller, which divides it slot by slot.
        return visualAmount;
    }

    /// <summary>
    /// Maps the row's seven visual amounts onto indexes 0 to 6. Both sides of a ratio and the
    /// internal sums rely on this order.
    /// </summary>
    private static void CalculateTotalAmounts(ConsolidatedCompositionRow consolidatedCompositionRow, ExtraConstraintValue externalConstraintValue, double?[] visualAmount)
    {
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsolute, externalConstraintValue.Factor, visualAmount, 0);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteDM, externalConstraintValue.Factor, visualAmount, 1);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteRef, externalConstraintValue.Factor, visualAmount, 2);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentage, externalConstraintValue.Factor, visualAmount, 3);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageDM, externalConstraintValue.Factor, visualAmount, 4);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageRef, externalConstraintValue.Factor, visualAmount, 5);
        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageConcentrate, externalConstraintValue.Factor, visualAmount, 6);
    }

    /// <summary>
    /// Adds factor × amount into the slot, treating a null slot as 0. A null amount leaves the slot
    /// untouched. For example, amounts 10 and 4 with factor 0.5 give 5 and then 7.
    /// </summary>
    private static void CalculateTotalAmount(double? amount, double factor, double?[] visualAmount, int index)
    {
        if (amount != null)
        {
            visualAmount[index] = visualAmount[index].GetValueOrDefault() + (factor * amount.Value);
        }
    }

    /// <summary>
    /// Only Sum-type internal constraints are computed here, against the consolidated composition.
    /// </summary>
    public static void CalculateInternalConstraintValues(
        Dictionary<string, ConsolidatedCompositionRow> consolidatedCompositionDic,
        InternalMaterialConstraintCollection internalMaterialConstraints)
    {
        CalculateInternalConstraintSumValues(consolidatedCompositionDic, internalMaterialConstraints, BestmixInternalMaterialConstraintType.Sum);
    }

    /// <summary>
    /// The main formula passes run in order: MainSum over the non-consolidated rows, then MainComb
    /// counts, then nutrient contributions.
    /// </summary>
    public static void CalculateInternalMainConstraintValues(
        Formula mainFormula,
        Dictionary<string, ConsolidatedCompositionRow> nonConsolidatedCompositionDic,
        InternalMaterialConstraintCollection internalMaterialConstraints,
        double applyCompositionDisplayFactor,
        double compositionUnitFactor,
        double applyFactor100,
        Dictionary<int, IngredientAnalysisValues> analysisValuesByIngredientId,
        ApplicationSettings applicationSettings)
    {
        CalculateInternalConstraintSumValues(nonConsolidatedCompositionDic, internalMaterialConstraints, BestmixInternalMaterialConstraintType.MainSum);
        CalculateInternalConstraintCombValues(mainFormula, internalMaterialConstraints, applyCompositionDisplayFactor);
        // Both system nutrient Ids must be set in applicationSettings. Calling .Value on a null
        // int? throws InvalidOperationException.
        CalculateInternalConstraintNutrientContributionValues(mainFormula, nonConsolidatedCompositionDic, internalMaterialConstraints, analysisValuesByIngredientId, applicationSettings.SystemNutrientDryMatterId!.Value, applicationSettings.SystemNutrientMoistureId!.Value, compositionUnitFactor, applyFactor100);
    }

    /// <summary>
    /// Sums factor-weighted visual amounts for every internal constraint of the given type and
    /// writes all seven results onto it.
    /// </summary>
    private static void CalculateInternalConstraintSumValues(
        Dictionary<string, ConsolidatedCompositionRow> compositionDic,
        InternalMaterialConstraintCollection internalMaterialConstraints,
        BestmixInternalMaterialConstraintType internalConstraintType)
    {
        // Loop through all internal constraints of the given type
        foreach (var internalConstraint in internalMaterialConstraints.Where(x => x.ExtraConstraintType == internalConstraintType))
        {
            // A fresh array is used for each constraint, so sums never carry over between
            // constraints.
            var visualAmount = new double?[7];

            // Loop through all numerator constraints of the internal material constraint and sum the visual amounts of all composition rows
            foreach (var extraConstraintValue in internalConstraint.Constraints.NumeratorConstraints)
            {
                // Entries with factor zero are skipped. Unlike the external path, rows are looked
                // up by the entry's own DomainKey.
                if (extraConstraintValue.Factor != 0d)
                {
                    // Try to translate the MaterialTypeName + ForeignId to an actual composition row
                    var compositionRow = compositionDic.GetValueForKey(extraConstraintValue.DomainKey);

                    // Entries whose key has no row add nothing. This check relies on the lookup
                    // returning null for a missing key.
                    if (compositionRow != null)
                    {
                        // These are the same seven index assignments that CalculateTotalAmounts
                        // makes.
                        CalculateTotalAmount(compositionRow.VisualAmountAbsolute, extraConstraintValue.Factor, visualAmount, 0);
                        CalculateTotalAmount(compositionRow.VisualAmountAbsoluteDM, extraConstraintValue.Factor, visualAmount, 1);
                        CalculateTotalAmount(compositionRow.VisualAmountAbsoluteRef, extraConstraintValue.Factor, visualAmount, 2);
                        CalculateTotalAmount(compositionRow.VisualAmountPercentage, extraConstraintValue.Factor, visualAmount, 3);
                        CalculateTotalAmount(compositionRow.VisualAmountPercentageDM, extraConstraintValue.Factor, visualAmount, 4);
                        CalculateTotalAmount(compositionRow.VisualAmountPercentageRef, extraConstraintValue.Factor, visualAmount, 5);
                        CalculateTotalAmount(compositionRow.VisualAmountPercentageConcentrate, extraConstraintValue.Factor, visualAmount, 6);
                    }
                }
            }

            // Slots that received no amounts are written as null, replacing any earlier value.
            internalConstraint.VisualAmountAbsolute = visualAmount[0];
            internalConstraint.VisualAmountAbsoluteDM = visualAmount[1];
            internalConstraint.VisualAmountAbsoluteRef = visualAmount[2];
            internalConstraint.VisualAmountPercentage = visualAmount[3];
            internalConstraint.VisualAmountPercentageDM = visualAmount[4];
            internalConstraint.VisualAmountPercentageRef = visualAmount[5];
            internalConstraint.VisualAmountPercentageConcentrate = visualAmount[6];
        }
    }

    /// <summary>
    /// For MainComb constraints, counts the numerator entries whose composition percentage is
    /// effectively above zero, and stores the count in NumberUsed.
    /// </summary>
    private static void CalculateInternalConstraintCombValues(Formula mainFormula, InternalMaterialConstraintCollection internalMaterialConstraints, double applyCompositionDisplayFactor)
    {
        // The same zero tolerance as the external combination count.
        const double isZeroRoundingFactor = -0.00000001d; // Round extremely small numbers to zero

        // With a display factor of 100 this gives 0.001, the threshold that the amount must
        // exceed.
        var roundingFactor = 0.00001 * applyCompositionDisplayFactor; // The same rounding value as when rounding the percentage in the composition grid row

        // The concentrate sub-formula is looked up at most once per call and reused across
        // constraints.
        Formula? concentrate = null;

        // Loop through all internal constraints of the given type
        foreach (var internalConstraint in internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb))
        {
            // Counting restarts for each constraint.
            var ingredientsUsed = 0;

            // Loop through all numerator constraints of the internal material constraint
            foreach (var extraConstraintValue in internalConstraint.Constraints.NumeratorConstraints)
            {
                // Entries with factor zero never count.
                if (extraConstraintValue.Factor != 0d)
                {
                    double? visualAmountPercentage = null;

                    // Only constraints whose type name is MainComb read a percentage. Any others
                    // leave it null, so nothing is counted for them.
                    if (internalConstraint.ExtraConstraintTypeName == "MainComb")
                    {
                        // Concentrate entries in a concentrate formulation read the first included
                        // sub-formula marked IsConcentrate, or the main formula if there is none.
                        // All other entries read the main formula's composition. The `??=` caches
                        // whichever formula is found.
                        visualAmountPercentage = (extraConstraintValue.IsConcentrate && mainFormula.FormulateAsConcentrate ? concentrate ??= mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate) ?? mainFormula : mainFormula).Composition.GetByDomainKey(extraConstraintValue.DomainKey)?.VisualAmountPercentage;
                    }

                    // Check if...
                    // ... the composition value is available and
                    // ... the composition value is greater than 0 (ignore ingredients that have been set to 0% - special cases like override materials)
                    if (visualAmountPercentage - roundingFactor > isZeroRoundingFactor)
                    {
                        // A null percentage fails the lifted comparison, so entries without a
                        // composition row are not counted.
                        ingredientsUsed++;
                    }
                }
            }

            // NumberUsed is always overwritten, with 0 when nothing qualifies.
            internalConstraint.NumberUsed = ingredientsUsed;
        }
    }

    /// <summary>
    /// Calculate only the <see cref="InternalMaterialConstraint.VisualAmountPercentage"/> for nutrient contribution constraints.
    /// </summary>
    private static void CalculateInternalConstraintNutrientContributionValues(
        Formula mainFormula,
        Dictionary<string, ConsolidatedCompositionRow> compositionRowsByDomainKey,
        InternalMaterialConstraintCollection internalMaterialConstraints,
        Dictionary<int, IngredientAnalysisValues> analysisValuesByIngredientId,
        int dryMatterNutrientId,
        int moistureNutrientId,
        double compositionUnitFactor,
        double applyFactor100)
    {
        // The unit factor is scaled by the feeding rate when one is set. For example, a factor of
        // 1 with a feeding rate of 0.5 gives 0.5.
        var voCompositionUnitFactor = compositionUnitFactor;
        // Stays 1 unless a concentrate sub-recipe supplies an evaporation factor.
        var concentrateFactor = 1d;

        if (mainFormula.FeedingRate is { } feedingRate)
        {
            voCompositionUnitFactor *= feedingRate;
        }

        // The evaporation factor is taken from the first included sub-recipe marked IsConcentrate,
        // and defaults to 1 if there is none or its factor is null.
        if (mainFormula.FormulateAsConcentrate)
        {
            concentrateFactor = mainFormula.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate)?.EvaporationFactor ?? 1d;
        }

        // Loop through all internal constraints of the given type
        foreach (var internalConstraint in internalMaterialConstraints.Where(x => BestmixInternalMaterialConstraintType.IsNutrientContribution(x.ExtraConstraintTypeName)))
        {
            // Nutrient contribution constraints must carry a NutrientId; .Value on null throws.
            var nutrientId = internalConstraint.NutrientId!.Value;
            // A single slot holds the sum of the nutrient contributions for this constraint.
            var visualAmount = new double?[1];

            foreach (var extraConstraintValue in internalConstraint.Constraints.NumeratorConstraints)
            {
                // Entries with factor zero, or without a row under their DomainKey, are skipped.
                if (extraConstraintValue.Factor != 0d && compositionRowsByDomainKey.TryGetValue(extraConstraintValue.DomainKey, out var compositionRow))
                {
                    double? analysisValueAbsoluteContribution;

                    // Ingredients read their nutrient value from the analysis dictionary.
                    // Sub-formulas read it from their own analysis.
                    if (extraConstraintValue.IsIngredient)
                    {
                        // The dictionary indexer throws KeyNotFoundException if the ingredient Id
                        // has no entry.
                        var productNutrientAnalysisValue = analysisValuesByIngredientId[extraConstraintValue.Ingredient!.Id].Analysis.GetByNutrientId(nutrientId);

                        // A missing nutrient value or a null absolute amount makes the product
                        // null, and CalculateTotalAmount then skips it.
                        analysisValueAbsoluteContribution = compositionRow.VisualAmountAbsolute * productNutrientAnalysisValue?.ValueAbsolute;

                        // Contributions from concentrate rows are scaled by the evaporation factor
                        // found earlier.
                        if (compositionRow.IsConcentrate)
                        {
                            analysisValueAbsoluteContribution *= concentrateFactor;
                        }

                        // Adds factor × contribution into the single slot.
                        CalculateTotalAmount(analysisValueAbsoluteContribution, extraConstraintValue.Factor, visualAmount, 0);
                    }
                    else
                    {
                        // First throws InvalidOperationException if no included sub-formula has
                        // the entry's Id.
                        var subFormula = mainFormula.IncludedSubFormulas.First(x => x.Id == extraConstraintValue.MaterialTypedId.Id);
                        var productNutrientAnalysisValue = subFormula.Analysis.GetByNutrientId(nutrientId);
                        // The absolute value is derived only when it is missing and a persisted
                        // value exists. Because the sub-formula's analysis value is mutated, later
                        // constraints reuse the result.
                        if (productNutrientAnalysisValue is { ValueAbsolute: null } && productNutrientAnalysisValue.PersistedValue is not null)
                        {
                            CalculateSubFormulaNutrientAnalysisValueAbsolute(subFormula, productNutrientAnalysisValue, internalConstraint, dryMatterNutrientId, moistureNutrientId);
                        }

                        // Same null propagation as for ingredients: a missing value contributes
                        // nothing.
                        analysisValueAbsoluteContribution = compositionRow.VisualAmountAbsolute * productNutrientAnalysisValue?.ValueAbsolute;

                        CalculateTotalAmount(analysisValueAbsoluteContribution, extraConstraintValue.Factor, visualAmount, 0);
                    }
                }
            }

            // A missing nutrient in the main formula makes the percentage null.
            var mainFormulaAnalysisValue = mainFormula.Analysis.GetByNutrientId(nutrientId);

            // Contribution share as a percentage. With a sum of 20, a unit factor of 0.5, a main
            // value of 50 and applyFactor100 of 1: 20 × 0.5 / 50 / 1 × 100 = 20. A null sum gives
            // null.
            internalConstraint.VisualAmountPercentage = ((visualAmount[0] * voCompositionUnitFactor) / mainFormulaAnalysisValue?.ValueAbsolute) / applyFactor100 * 100.0;
        }
    }

    /// <summary>
    /// Fills in ValueAbsolute on the given analysis value from its persisted value, using the
    /// formula's dry matter analysis.
    /// </summary>
    private static void CalculateSubFormulaNutrientAnalysisValueAbsolute(Formula formula, AnalysisValue productNutrientAnalysisValue, InternalMaterialConstraint internalMaterialConstraint, int dryMatterNutrientId, int moistureNutrientId)
    {
        // This may be null if the formula has no dry matter value; it is passed on as is.
        var dryMatterAnalysisValue = formula.Analysis.GetByNutrientId(dryMatterNutrientId);

        // The persisted value is treated as dry-matter based when the formula's AnalysisBase is
        // OnDryMatter. The result overwrites the value in place.
        productNutrientAnalysisValue.ValueAbsolute = Business.Calculation.AnalysisCalculator.GetValueAbsolute(
            productNutrientAnalysisValue.PersistedValue,
            formula.AnalysisBase == BestmixAnalysisBase.OnDryMatter,
            internalMaterialConstraint.Nutrient!,
            dryMatterNutrientId,
            moistureNutrientId,
            dryMatterAnalysisValue);
    }
}
