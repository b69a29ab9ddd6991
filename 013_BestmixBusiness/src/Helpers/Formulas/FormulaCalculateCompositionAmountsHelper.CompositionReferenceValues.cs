/*
 * Converts a formula's composition between stored reference values and their display-unit
 * ("visual") forms. SetConsolidatedCompositionReferenceValues turns the reference visual amounts
 * of consolidated rows back into base values. RestoreCompositionReferenceValues copies reference
 * visuals into the live visual fields of the main formula and its included subformulas, then
 * recomputes amounts and visual amounts from them. The Reset methods clear reference values, and
 * CalculateReferenceVisualAmountsFormulaAndSubRecipes fills reference visuals from base values,
 * including the on-top totals. Absolute amounts pass through factor100 and percentages through the
 * composition display factor, dividing toward base and, for on-top amounts, multiplying toward
 * display.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Reads reference visual amounts from freshly consolidated rows and stores them back on
        /// the matching consolidated composition values in base units, undoing each display scaling
        /// separately.
        /// </summary>
        public async Task SetConsolidatedCompositionReferenceValues(Formula mainFormula)
        {
            // Applying factor100 to 1 yields the factor itself, which is used below as a divisor;
            // if it is null, every amount divided by it becomes null.
            var factor100 = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, (double?)1, true);
            var displayWeightConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var compositionNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            // This is the display value of one base nutrient unit, so dividing by it reverses a
            // linear conversion; for example, if 1 converts to 1000, a reference visual of 500
            // stores 0.5. When the conversion returns null, the ?? 1 leaves values unscaled.
            double nutrientSumDividend = FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, compositionNutrientConverter, 1) ?? 1;

            var consolidatedCompositionRowHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(_businessServices);
            // The key combines material id and concentrate flag, so one material can appear once
            // as concentrate and once not; ToDictionary throws if consolidation produces two rows
            // with the same key.
            var consolidatedCompositionRows = consolidatedCompositionRowHelper.ConsolidateComposition(mainFormula).ToDictionary(x => OverwritableObject.CreateDomainKey(x.MaterialId, x.IsConcentrate));

            double displayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);

            foreach (ConsolidatedCompositionValue mainValue in mainFormula.ConsolidatedComposition.Values)
            {
                // Consolidated values with no matching row keep whatever reference values they
                // already had.
                if (consolidatedCompositionRows.TryGetValue(mainValue.DomainKey, out var row))
                {
                    // Example: a reference visual of 250 that converts to 250 base, with a
                    // factor100 of 100, stores 2.5.
                    mainValue.ReferenceAmountAbsolute = displayWeightConverter.ConvertValueFromUnitSystemToBase(row.ReferenceVisualAmountAbsolute) / factor100;
                    mainValue.ReferenceAmountAbsoluteDM = displayWeightConverter.ConvertValueFromUnitSystemToBase(row.ReferenceVisualAmountAbsoluteDM) / factor100;

                    //calculate reference values:
                    mainValue.ReferenceAmountAbsoluteRef = row.ReferenceVisualAmountAbsoluteRef / nutrientSumDividend;
                    // Percentages are divided by the display factor rather than converted, since
                    // they carry no weight unit.
                    mainValue.ReferenceAmountPercentage = row.ReferenceVisualAmountPercentage / displayFactor;
                    mainValue.ReferenceAmountPercentageDM = row.ReferenceVisualAmountPercentageDM / displayFactor;
                    mainValue.ReferenceAmountPercentageRef = row.ReferenceVisualAmountPercentageRef / displayFactor;

                    // The concentrate percentage is only restored for concentrate formulas;
                    // otherwise its previous value is left untouched.
                    if (mainFormula.IsConcentrate)
                    {
                        mainValue.ReferencePercentageConcentrate = row.ReferenceVisualPercentageConcentrate / displayFactor;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the reference visual values back as the current visual values, rebuilds absolute
        /// amounts from them, and then reruns the full amount and visual calculation.
        /// </summary>
        public async Task RestoreCompositionReferenceValues(Formula mainFormula)
        {
            // Holds the main formula first, followed by its included subformulas, so that the copy
            // loop covers every composition.
            var allFormulas = new List<Formula> { mainFormula }.Concat(mainFormula.IncludedSubFormulas).ToList();

            var displayWeightConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            //first reset the VisualAmountAbsoluteMain and VisualAmountPercentageMain:
            foreach (Formula formula in allFormulas)
            {
                foreach (var compositionValue in formula.Composition)
                {
                    compositionValue.VisualAmountAbsoluteMain = compositionValue.ReferenceVisualAmountAbsoluteMain;
                    compositionValue.VisualAmountAbsoluteDMMain = compositionValue.ReferenceVisualAmountAbsoluteDMMain;
                    compositionValue.VisualAmountAbsoluteRefMain = compositionValue.ReferenceVisualAmountAbsoluteRefMain;
                    compositionValue.VisualAmountPercentageMain = compositionValue.ReferenceVisualAmountPercentageMain;
                    compositionValue.VisualAmountPercentage = compositionValue.ReferenceVisualAmountPercentage;
                    compositionValue.VisualAmountPercentageDMMain = compositionValue.ReferenceVisualAmountPercentageDMMain;
                    compositionValue.VisualAmountPercentageDM = compositionValue.ReferenceVisualAmountPercentageDM;
                    compositionValue.VisualAmountPercentageRefMain = compositionValue.ReferenceVisualAmountPercentageRefMain;
                    compositionValue.VisualAmountPercentageRef = compositionValue.ReferenceVisualAmountPercentageRef;
                    // The absolute visual amount comes from the sub-recipe ingoing weight
                    // reference and not from a main-level reference field.
                    compositionValue.VisualAmountAbsolute = compositionValue.ReferenceVisualIngoingWeightSubRecipe;
                    if (compositionValue.IsConcentrate)
                    {
                        // For concentrate rows, this overrides the percentage assigned a few lines
                        // above.
                        compositionValue.VisualAmountPercentage = compositionValue.ReferenceVisualPercentConcentrate;
                    }
                }
            }

            // Without an absolute composition, the shared routine derives the main amounts;
            // otherwise they are converted directly from the restored main visual absolutes.
            if (!mainFormula.HasAbsoluteComposition)
            {
                await CalculateAmountFromVisualAmountAbsoluteMain(mainFormula, mainFormula);
            }
            else
            {
                //calculate the amountAbsolute from the visualAmountAbsoluteMain
                double? factor100 = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, ((double?)1), true);

                //calculate the sum of the concentrate composition
                double? concentrateSumDividend = null;
                if (mainFormula.FormulateAsConcentrate)
                {
                    // Only the first concentrate subformula is used; if there is none,
                    // concentrateSumDividend stays null.
                    var concentrateFormula = mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    if (concentrateFormula is not null)
                    {
                        foreach (var compositionValue in concentrateFormula.Composition)
                        {
                            compositionValue.AmountAbsolute = displayWeightConverter.ConvertValueFromUnitSystemToBase(compositionValue.VisualAmountAbsoluteMain);
                            compositionValue.AmountAbsolute = compositionValue.AmountAbsolute / factor100;

                            // Recomputes the visual absolute from the restored amount, scaled
                            // against the concentrate formula, so that both stay consistent.
                            compositionValue.VisualAmountAbsolute = displayWeightConverter.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, concentrateFormula, compositionValue.AmountAbsolute, true));
                        }

                        // With no non-null amounts this sum is 0, which differs from the null left
                        // when no concentrate formula exists.
                        concentrateSumDividend = concentrateFormula.Composition.Where(x => x.AmountAbsolute.HasValue).Sum(x => x.AmountAbsolute);
                    }
                }

                foreach (var compositionValue in mainFormula.Composition)
                {
                    if (compositionValue.IsConcentrate)
                    {
                        // The concentrate row in the main formula takes the total of the
                        // concentrate subformula, which is null when not formulating as a
                        // concentrate or when no concentrate subformula was found.
                        compositionValue.AmountAbsolute = concentrateSumDividend;
                    }
                    else
                    {
                        compositionValue.AmountAbsolute = displayWeightConverter.ConvertValueFromUnitSystemToBase(compositionValue.VisualAmountAbsoluteMain);
                        //divide by 100 because the amounts in the main formula are stored as a percentage
                        compositionValue.AmountAbsolute = compositionValue.AmountAbsolute / factor100;
                    }

                    // Rounds the amount back through factor100 and the unit converter so that the
                    // visual absolute matches the amount just stored.
                    compositionValue.VisualAmountAbsolute = displayWeightConverter.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, mainFormula, compositionValue.AmountAbsolute, true));
                }
            }

            // neccessary for evaportion formulas after recalculation. i.e. base composition might have changed
            if (mainFormula.HasEvaporationTill)
            {
                // Runs after the main amounts are restored and before the subrecipe amounts and
                // CalculateAmounts, so that those steps see the updated factor.
                await new FormulaHelper(_businessServices).SetEvaporationFactor(mainFormula, mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true, false);
            }

            foreach (RecipeBase subRecipe in mainFormula.IncludedSubFormulas)
            {
                // Each subrecipe's amounts are derived from its restored main visual absolutes,
                // relative to the main formula.
                await CalculateAmountFromVisualAmountAbsoluteMain(mainFormula, subRecipe);
            }

            // Amounts must be complete before the visual passes below, which read them.
            await CalculateAmounts(mainFormula);

            //calculate visual amounts
            await CalculateVisualAmountsFormulaAndSubRecipes(mainFormula);
            // The main visual amounts are computed after the per-formula ones, using the formula
            // cache.
            await CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);
            await CalculateVisualAmountsExternalSumFormula(mainFormula, null);
        }

        /// <summary>
        /// Clears reference values on every composition value of the main formula and its included
        /// subformulas.
        /// </summary>
        public void ResetCompositionReferenceValues(Formula mainFormula)
        {
            var allFormulas = new List<Formula>();
            allFormulas.Add(mainFormula);
            allFormulas = allFormulas.Concat(mainFormula.IncludedSubFormulas).ToList();

            foreach (Formula formula in allFormulas)
            {
                foreach (var compositionValue in formula.Composition)
                {
                    ResetCompositionValueReferenceValues(compositionValue);
                }
            }
        }

        /// <summary>
        /// Single-value entry point, so callers can clear one composition value without walking a
        /// formula.
        /// </summary>
        public void ResetCompositionValueReferenceValues(CompositionValue compositionValue)
        {
            compositionValue.ClearReferenceValues();
        }

        /// <summary>
        /// Only the consolidated composition of the main formula is cleared; subformulas have no
        /// pass here.
        /// </summary>
        public void ResetConsolidatedCompositionReferenceValues(Formula mainFormula)
        {
            foreach (var compositionValue in mainFormula.ConsolidatedComposition.Values)
            {
                ResetConsolidatedCompositionValueReferenceValues(compositionValue);
            }
        }

        public void ResetConsolidatedCompositionValueReferenceValues(ConsolidatedCompositionValue compositionValue)
        {
            compositionValue.ClearReferenceValues();
        }

        /// <summary>
        /// Fills the reference visual fields from base reference values, for the composition tree,
        /// the on-top totals and, for recipes, the feeding rates.
        /// </summary>
        public async Task CalculateReferenceVisualAmountsFormulaAndSubRecipes(Formula mainFormula)
        {
            var displayWeightConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var displayNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            // The delegate captures mainFormula, so every nutrient conversion in the recursion is
            // made relative to the main formula.
            Func<double?, double?> displayNutrientFunc = delegate (double? value)
            {
                return FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, displayNutrientConverter, value);
            };

            // The main formula is passed as both root and current formula, with null as the third
            // argument for the top level.
            CalculateReferenceVisualAmountsRecursive(mainFormula, mainFormula, null, displayWeightConverter, displayNutrientFunc);

            CalculateReferenceVisualTotalAmountsOnTop(mainFormula, displayWeightConverter);

            // Feeding-rate reference visuals exist only for Recipe instances.
            if (mainFormula is Recipe dietRecipe)
            {
                RecipeFeedingRateHelper.CalculateFeedingRateVisualReferenceValues(dietRecipe, displayWeightConverter);
            }
        }

        /// <summary>
        /// Writes each on-top reference value in display form to both ReferenceValuesOnTop and the
        /// matching visual extra-information value.
        /// </summary>
        public void CalculateReferenceVisualTotalAmountsOnTop(Formula mainFormula, UnitConverterComposition unitConverterComposition)
        {
            // Multiplying by this factor mirrors the division by the display factor in
            // SetConsolidatedCompositionReferenceValues.
            var displayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);

            ExtraInformationTypedValue totalAmountValue = mainFormula.VisualTotalAmountOnTop;
            FormulaReferenceValuesOnTop formulaReferenceValuesOnTop = mainFormula.ReferenceValuesOnTop;
            // A null reference amount yields a null visual value through lifted multiplication.
            double? tempVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceTotalAmount * displayFactor;
            formulaReferenceValuesOnTop.ReferenceVisualTotalAmount = tempVisualValue;
            totalAmountValue.ReferenceVisualValue = tempVisualValue;

            ExtraInformationTypedValue basisAmountValue = mainFormula.VisualBasisAmountOnTop;
            FormulaReferenceValuesOnTop formulaReferenceValuesOnTop2 = mainFormula.ReferenceValuesOnTop;
            tempVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceBasisAmount * displayFactor;
            formulaReferenceValuesOnTop2.ReferenceVisualBasisAmount = tempVisualValue;
            basisAmountValue.ReferenceVisualValue = tempVisualValue;

            ExtraInformationTypedValue concentratePercentageValue = mainFormula.VisualConcentrateAmountOnTop;
            FormulaReferenceValuesOnTop formulaReferenceValuesOnTop3 = mainFormula.ReferenceValuesOnTop;
            tempVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceConcentrateAmount * displayFactor;
            formulaReferenceValuesOnTop3.ReferenceVisualConcentrateAmount = tempVisualValue;
            concentratePercentageValue.ReferenceVisualValue = tempVisualValue;

            ExtraInformationTypedValue totalWeightValue = mainFormula.VisualTotalWeightOnTop;
            // Weights go through the unit converter instead of the display factor, because they
            // carry a weight unit.
            mainFormula.ReferenceValuesOnTop.ReferenceVisualTotalWeight = tempVisualValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(mainFormula.ReferenceValuesOnTop.ReferenceTotalWeight);
            totalWeightValue.ReferenceVisualValue = tempVisualValue;

            // Only rations carry a dry-matter total weight.
            if (mainFormula is Ration ration)
            {
                ExtraInformationTypedValue totalWeightValueDM = ration.VisualTotalWeightDMOnTop;
                ration.ReferenceValuesOnTop.ReferenceVisualTotalWeightDM = tempVisualValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(ration.ReferenceValuesOnTop.ReferenceTotalWeightDM);
                totalWeightValueDM.ReferenceVisualValue = tempVisualValue;
            }

            ExtraInformationTypedValue basisWeightValue = mainFormula.VisualBasisWeightOnTop;
            mainFormula.ReferenceValuesOnTop.ReferenceVisualBasisWeight = tempVisualValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(mainFormula.ReferenceValuesOnTop.ReferenceBasisWeight);
            basisWeightValue.ReferenceVisualValue = tempVisualValue;

            //concentrateweightontop
            ExtraInformationTypedValue concentrateWeightValue = mainFormula.VisualConcentrateWeightOnTop;
            // Concentrate and net weights follow the same pattern: base to unit system, then
            // stored in both places.
            mainFormula.ReferenceValuesOnTop.ReferenceVisualConcentrateWeight = tempVisualValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(mainFormula.ReferenceValuesOnTop.ReferenceConcentrateWeight);
            concentrateWeightValue.ReferenceVisualValue = tempVisualValue;

            //netweightontop
            ExtraInformationTypedValue netWeightValue = mainFormula.VisualNetWeightOnTop;
            mainFormula.ReferenceValuesOnTop.ReferenceVisualNetWeight = tempVisualValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(mainFormula.ReferenceValuesOnTop.ReferenceNetWeight);
            netWeightValue.ReferenceVisualValue = tempVisualValue;
        }
    }
}
