/*
 * Moves a formula's reference composition values between their stored form and their display form,
 * and snapshots the current display values as the previous solution. The visual pass walks a
 * formula's composition and recurses into the sub-formula behind each recipe-base entry. It scales
 * percentages by the formula's display factor, and either converts stored absolute amounts to the
 * display unit system (main formula and concentrates) or derives them from the parent entry's
 * visual values. The reverse pass visits the main formula and each included sub-formula in turn,
 * dividing the factors back out and converting display units to base. It then derives the main
 * formula's top-level reference totals and weights.
 */
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        #region CalculateReferenceVisualAmountsRecursive

        /// <summary>
        /// Fills the ReferenceVisual fields of each composition entry from its stored Reference
        /// fields, depth first: each recipe-base entry is followed at once into its sub-formula,
        /// with itself as parentCompositionValue, before the next sibling is handled. A formula
        /// that is neither the main formula nor a concentrate reads its parent's visual absolute
        /// amounts, feeding rates and main percentages. The parent entry is fully filled before the
        /// recursive call, so those values are already in place.
        /// </summary>
        private void CalculateReferenceVisualAmountsRecursive(Formula mainFormula, Formula formula, CompositionValue parentCompositionValue, UnitConverterComposition unitConverterComposition, Func<double?, double?> convertRefValueFromBase)
        {
            // Formulas opened as included sub-formulas are left untouched, and so is everything
            // below them, since the recursion into their recipe bases never starts.
            if (formula.IsOpenedAsIncludedSubFormula)
                return;

            // Computed from the main formula at every level of the recursion, so absolute weights
            // at all levels are scaled alike; the reverse pass divides by the same factor.
            var convertTotalValuesFactor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1, true);
            // Per-formula factor: stored percentages are multiplied by it for display, and the
            // sub-formula branch divides by it again to get a plain fraction.
            var compositionDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);
            foreach (var compositionValue in formula.Composition)
            {
                // Gather all the visual data
                compositionValue.ReferenceVisualAmountPercentage = compositionValue.ReferenceAmountPercentage * compositionDisplayFactor;
                compositionValue.ReferenceVisualAmountPercentageDM = compositionValue.ReferenceAmountPercentageDM * compositionDisplayFactor;
                compositionValue.ReferenceVisualAmountPercentageRef = compositionValue.ReferenceAmountPercentageRef * compositionDisplayFactor;

                // The main formula and concentrates are anchored on their own stored absolute
                // amounts, and their main-level percentages are simply their own percentages.
                if (formula.Id == mainFormula.Id || formula.IsConcentrate)
                {
                    compositionValue.ReferenceVisualAmountAbsoluteMain = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.ReferenceAmountAbsoluteMain) * convertTotalValuesFactor;
                    compositionValue.ReferenceVisualAmountAbsoluteDMMain = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.ReferenceAmountAbsoluteDMMain) * convertTotalValuesFactor;
                    // The reference-basis amount goes through the caller's converter function
                    // instead of the composition unit converter, and is not multiplied by
                    // convertTotalValuesFactor.
                    compositionValue.ReferenceVisualAmountAbsoluteRefMain = convertRefValueFromBase(compositionValue.ReferenceAmountAbsoluteRefMain);
                    compositionValue.ReferenceVisualIngoingWeightConcentrate = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.ReferenceIngoingWeightConcentrate) * convertTotalValuesFactor;
                    compositionValue.ReferenceVisualPercentConcentrate = compositionValue.ReferencePercentConcentrate * compositionDisplayFactor;

                    compositionValue.ReferenceVisualAmountPercentageMain = compositionValue.ReferenceVisualAmountPercentage;
                    compositionValue.ReferenceVisualAmountPercentageDMMain = compositionValue.ReferenceVisualAmountPercentageDM;
                    compositionValue.ReferenceVisualAmountPercentageRefMain = compositionValue.ReferenceVisualAmountPercentageRef;
                }
                else
                {
                    // A child's share of the main total is its parent's visual amount times its
                    // own fraction. With a display factor of 100, a parent at 200 and a child
                    // shown as 25 give 200 * 25 / 100 = 50.
                    compositionValue.ReferenceVisualAmountAbsoluteMain = (parentCompositionValue.ReferenceVisualAmountAbsoluteMain * compositionValue.ReferenceVisualAmountPercentage) / compositionDisplayFactor;
                    compositionValue.ReferenceVisualAmountAbsoluteDMMain = (parentCompositionValue.ReferenceVisualAmountAbsoluteDMMain * compositionValue.ReferenceVisualAmountPercentageDM) / compositionDisplayFactor;
                    compositionValue.ReferenceVisualAmountAbsoluteRefMain = (parentCompositionValue.ReferenceVisualAmountAbsoluteRefMain * compositionValue.ReferenceVisualAmountPercentageRef) / compositionDisplayFactor;

                    // Feeding rates are only written in this branch; for the main formula and
                    // concentrates this method leaves them as they are.
                    compositionValue.ReferenceVisualFeedingRate = (parentCompositionValue.ReferenceVisualFeedingRate * compositionValue.ReferenceVisualAmountPercentage) / compositionDisplayFactor;
                    // The DM feeding rate is scaled by the DM percentage, like the DM absolute
                    // amount above.
                    compositionValue.ReferenceVisualFeedingRateDM = (parentCompositionValue.ReferenceVisualFeedingRateDM * compositionValue.ReferenceVisualAmountPercentageDM) / compositionDisplayFactor;
                    // Main percentages chain multiplicatively down the tree: a child shown as 25
                    // at a factor of 100 (fraction 0.25), under a parent at 40 of the main
                    // formula, gives 0.25 * 40 = 10.
                    compositionValue.ReferenceVisualAmountPercentageMain = (compositionValue.ReferenceVisualAmountPercentage / compositionDisplayFactor) * parentCompositionValue.ReferenceVisualAmountPercentageMain;
                    compositionValue.ReferenceVisualAmountPercentageDMMain = (compositionValue.ReferenceVisualAmountPercentageDM / compositionDisplayFactor) * parentCompositionValue.ReferenceVisualAmountPercentageDMMain;
                    compositionValue.ReferenceVisualAmountPercentageRefMain = (compositionValue.ReferenceVisualAmountPercentageRef / compositionDisplayFactor) * parentCompositionValue.ReferenceVisualAmountPercentageRefMain;
                    // Unlike the absolute amounts above, the sub-recipe ingoing weight comes from
                    // the entry's own stored value, not from the parent.
                    compositionValue.ReferenceVisualIngoingWeightSubRecipe = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.ReferenceIngoingWeightSubRecipe) * convertTotalValuesFactor;
                }

                // Recursion ends at entries that are not recipe bases; a sub-formula referenced
                // from several entries is visited once per entry.
                if (compositionValue.IsRecipeBase)
                {
                    var subFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    CalculateReferenceVisualAmountsRecursive(mainFormula, subFormula, compositionValue, unitConverterComposition, convertRefValueFromBase);
                }
            }
        }

        #endregion

        #region CalculateReferenceAmounts

        /// <summary>
        /// Reverse of the visual pass: it reads the ReferenceVisual values shown to the user and
        /// writes the stored Reference values, then the top-level reference totals. Both unit
        /// converters are built anew on each call.
        /// </summary>
        public async Task CalculateReferenceAmountsFormulaAndSubRecipes(Formula mainFormula)
        {
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            // Obtained by converting the value 1.0, so it acts as a factor that can be divided out
            // per entry; it may be null, which CalculateReferenceAmounts treats as 1.
            var convertReferenceValueFromBaseFactor = FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, 1.0);

            var formulas = new List<Formula>(new [] { mainFormula });
            // Main formula first, then each included sub-formula in list order. No recursion is
            // needed here, because every formula is visited directly and no value is taken from a
            // parent.
            foreach (var formula in formulas.Concat(mainFormula.IncludedSubFormulas))
                CalculateReferenceAmounts(mainFormula, formula, unitConverterComposition, convertReferenceValueFromBaseFactor);

            var compositionDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
            // Top-level amounts only drop the main formula's display factor. The weights below are
            // converted to base units but, unlike composition weights, are not divided by
            // convertTotalValuesFactor.
            mainFormula.ReferenceValuesOnTop.ReferenceTotalAmount = mainFormula.ReferenceValuesOnTop.ReferenceVisualTotalAmount / compositionDisplayFactor;
            mainFormula.ReferenceValuesOnTop.ReferenceBasisAmount = mainFormula.ReferenceValuesOnTop.ReferenceVisualBasisAmount / compositionDisplayFactor;
            mainFormula.ReferenceValuesOnTop.ReferenceConcentrateAmount = mainFormula.ReferenceValuesOnTop.ReferenceVisualConcentrateAmount / compositionDisplayFactor;

            mainFormula.ReferenceValuesOnTop.ReferenceTotalWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(mainFormula.ReferenceValuesOnTop.ReferenceVisualTotalWeight);
            // Only a Ration carries a dry-matter total weight.
            if (mainFormula is Ration ration)
                ration.ReferenceValuesOnTop.ReferenceTotalWeightDM = unitConverterComposition.ConvertValueFromUnitSystemToBase(ration.ReferenceValuesOnTop.ReferenceVisualTotalWeightDM);
            mainFormula.ReferenceValuesOnTop.ReferenceBasisWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(mainFormula.ReferenceValuesOnTop.ReferenceVisualBasisWeight);
            mainFormula.ReferenceValuesOnTop.ReferenceConcentrateWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(mainFormula.ReferenceValuesOnTop.ReferenceVisualConcentrateWeight);
            mainFormula.ReferenceValuesOnTop.ReferenceNetWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(mainFormula.ReferenceValuesOnTop.ReferenceVisualNetWeight);
        }

        /// <summary>
        /// Per-formula inverse of the visual step. Absolute values are converted from the display
        /// unit system to base and divided by the main formula's total-values factor, and
        /// percentages are divided by this formula's display factor. Each entry depends only on its
        /// own fields, so the order of entries and formulas does not affect the result.
        /// </summary>
        private void CalculateReferenceAmounts(Formula mainFormula, Formula formula, UnitConverterComposition unitConverterComposition, double? convertReferenceValueFromBaseFactor)
        {
            if (formula.IsOpenedAsIncludedSubFormula)
                return;

            var convertTotalValuesFactor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1, true);
            // A null reference factor leaves reference-basis amounts unscaled.
            var convertReferenceValueFromBase = convertReferenceValueFromBaseFactor ?? 1.0;
            var compositionDisplayFactorMain = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
            var compositionDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);


            foreach (var compositionValue in formula.Composition)
            {
                compositionValue.ReferenceAmountAbsoluteMain = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.ReferenceVisualAmountAbsoluteMain) / convertTotalValuesFactor;
                compositionValue.ReferenceAmountAbsoluteDMMain = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.ReferenceVisualAmountAbsoluteDMMain) / convertTotalValuesFactor;
                // The reference-basis amount is only divided by the reference factor, with no
                // composition unit conversion and no total-values factor.
                compositionValue.ReferenceAmountAbsoluteRefMain = compositionValue.ReferenceVisualAmountAbsoluteRefMain / convertReferenceValueFromBase;
                compositionValue.ReferenceIngoingWeightConcentrate = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.ReferenceVisualIngoingWeightConcentrate) / convertTotalValuesFactor;

                // For the main formula and concentrates, the visual percentages equal their
                // main-formula copies, so the stored percentage is rebuilt from the Main field
                // with this formula's own factor, the one the visual step multiplied in, as is
                // ReferencePercentConcentrate.
                if (formula.Id == mainFormula.Id || formula.IsConcentrate)
                {
                    compositionValue.ReferenceAmountPercentage = compositionValue.ReferenceVisualAmountPercentageMain / compositionDisplayFactor;
                    compositionValue.ReferenceAmountPercentageDM = compositionValue.ReferenceVisualAmountPercentageDMMain / compositionDisplayFactor;
                    compositionValue.ReferenceAmountPercentageRef = compositionValue.ReferenceVisualAmountPercentageRefMain / compositionDisplayFactor;
                    compositionValue.ReferencePercentConcentrate = compositionValue.ReferenceVisualPercentConcentrate / compositionDisplayFactor;
                    continue;
                }

                compositionValue.ReferenceAmountPercentage = compositionValue.ReferenceVisualAmountPercentage / compositionDisplayFactor;
                compositionValue.ReferenceAmountPercentageDM = compositionValue.ReferenceVisualAmountPercentageDM / compositionDisplayFactor;
                compositionValue.ReferenceAmountPercentageRef = compositionValue.ReferenceVisualAmountPercentageRef / compositionDisplayFactor;
                // The sub-recipe ingoing weight is stored only for formulas that are neither main
                // nor concentrate, because the branch above skips the rest of the loop body with
                // continue.
                compositionValue.ReferenceIngoingWeightSubRecipe = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.ReferenceVisualIngoingWeightSubRecipe) / convertTotalValuesFactor;
            }

        }

        #endregion

        #region SetCompositionPreviousSolutionValues

        /// <summary>
        /// Copies each entry's current visual amounts and percentages into its PreviousSolution
        /// fields, for the main formula and every included sub-formula. There is no
        /// IsOpenedAsIncludedSubFormula check here, unlike in the reference passes.
        /// </summary>
        public async Task SetCompositionPreviousSolutionValues(Formula mainFormula)
        {
            var formulasSingleton = new [] { mainFormula };
            foreach (var formula in formulasSingleton.Concat(mainFormula.IncludedSubFormulas))
            {
                foreach (var compositionValue in formula.Composition)
                {
                    compositionValue.PreviousSolutionVisualAmountAbsolute = compositionValue.VisualAmountAbsolute;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteMain = compositionValue.VisualAmountAbsoluteMain;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain = compositionValue.VisualAmountAbsoluteDMMain;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain = compositionValue.VisualAmountAbsoluteRefMain;

                    compositionValue.PreviousSolutionVisualAmountPercentageMain = compositionValue.VisualAmountPercentageMain;
                    compositionValue.PreviousSolutionVisualAmountPercentageDMMain = compositionValue.VisualAmountPercentageDMMain;
                    compositionValue.PreviousSolutionVisualAmountPercentageRefMain = compositionValue.VisualAmountPercentageRefMain;

                    compositionValue.PreviousSolutionVisualAmountPercentage = compositionValue.VisualAmountPercentage;
                    compositionValue.PreviousSolutionVisualAmountPercentageDM = compositionValue.VisualAmountPercentageDM;
                    compositionValue.PreviousSolutionVisualAmountPercentageRef = compositionValue.VisualAmountPercentageRef;
                }
            }

            // Runs after the copy, so the per-formula calculation sees the PreviousSolution fields
            // just set.
            await CalculatePreviousSolutionAmountsFormulaAndSubRecipes(mainFormula);
        }

        /// <summary>
        /// Same setup as the reference pass: fresh converters, one reference factor for the whole
        /// main formula, then the main formula and each included sub-formula in order.
        /// </summary>
        public async Task CalculatePreviousSolutionAmountsFormulaAndSubRecipes(Formula mainFormula)
        {
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            var convertReferenceValueFromBaseFactor = FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, 1.0);

            var formulas = new List<Formula>(new[] { mainFormula });
            foreach (var formula in formulas.Concat(mainFormula.IncludedSubFormulas))
                CalculatePreviousSolutionAmounts(mainFormula, formula, unitConverterComposition, convertReferenceValueFromBaseFactor);
        }

        #endregion
    }
}
