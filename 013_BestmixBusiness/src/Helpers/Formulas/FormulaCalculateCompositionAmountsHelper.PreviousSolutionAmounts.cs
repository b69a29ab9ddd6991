/*
 * Converts stored previous-solution amounts of a formula's composition to and from their displayed
 * (visual) values, and rewrites absolute amounts after rounding or after a user edit.
 * CalculatePreviousSolutionAmounts turns visual values back into base values. The public visual
 * method walks the main formula and, through entries flagged as recipe bases, each nested
 * sub-recipe, deriving each nested entry's main-level values from its parent entry.
 * RestoreRoundedWeight and SetVisualAmountAbsoluteMain write new absolute amounts into the
 * composition, then call the other helpers that recompute totals, prices, analysis and visual
 * data. Each method works by mutating the composition values of the formulas passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Inverse of the visual step below: each visual previous-solution value is converted back
        /// to base units and divided by the same factors that the visual step multiplies by. The
        /// main formula and concentrates fill the "Main" fields, while other sub-formulas fill only
        /// their own absolute and percentage fields.
        /// </summary>
        private void CalculatePreviousSolutionAmounts(Formula mainFormula, Formula formula,
               UnitConverterComposition unitConverterComposition, double? convertReferenceValueFromBaseFactor)
        {
            // Uses the main formula's factor for every formula, so values at every level are
            // scaled relative to the main formula.
            double? factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
            // A null reference conversion factor leaves the reference amount unscaled, since
            // dividing by 1 changes nothing.
            double convertReferenceValueFromBaseFactorCalculated = convertReferenceValueFromBaseFactor ?? 1;

            double displayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
            // The display factor depends on which formula is being processed, so percentages are
            // unscaled per formula.
            double currentDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);

            foreach (var compositionValue in formula.Composition)
            {
                // The main formula and concentrates keep their values on the main level, so their
                // base percentages come from the "Main" visual percentages.
                if (formula.Id == mainFormula.Id || formula.IsConcentrate)
                {
                    // Converts from the unit system to base first and divides by the factor
                    // afterwards. If factor is null, the lifted division yields null.
                    compositionValue.PreviousSolutionAmountAbsoluteMain = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.PreviousSolutionVisualAmountAbsoluteMain) / factor;
                    compositionValue.PreviousSolutionAmountAbsoluteDMMain = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain) / factor;
                    // The reference amount is not unit-converted; only the supplied reference
                    // factor is removed.
                    compositionValue.PreviousSolutionAmountAbsoluteRefMain = compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain / convertReferenceValueFromBaseFactorCalculated;
                    compositionValue.PreviousSolutionAmountPercentage = compositionValue.PreviousSolutionVisualAmountPercentageMain / currentDisplayFactor;
                    compositionValue.PreviousSolutionAmountPercentageDM = compositionValue.PreviousSolutionVisualAmountPercentageDMMain / currentDisplayFactor;
                    compositionValue.PreviousSolutionAmountPercentageRef = compositionValue.PreviousSolutionVisualAmountPercentageRefMain / currentDisplayFactor;
                }
                else
                {
                    // Sub-formulas store only their own absolute amount; main-level absolute
                    // values for them are derived from the parent during visualization.
                    compositionValue.PreviousSolutionAmountAbsolute = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.PreviousSolutionVisualAmountAbsolute) / factor;
                    compositionValue.PreviousSolutionAmountPercentage = compositionValue.PreviousSolutionVisualAmountPercentage / currentDisplayFactor;
                    compositionValue.PreviousSolutionAmountPercentageDM = compositionValue.PreviousSolutionVisualAmountPercentageDM / currentDisplayFactor;
                    compositionValue.PreviousSolutionAmountPercentageRef = compositionValue.PreviousSolutionVisualAmountPercentageRef / currentDisplayFactor;
                }
            }
        }

        // Must be called after calculation, because it visualizes amount of composition
        public async Task CalculatePreviousSolutionVisualAmountsFormulaAndSubRecipes(Formula mainFormula)
        {
            // Both converters are built once here and handed down, so the recursion does not
            // rebuild them for each sub-recipe.
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
            
            // Captures mainFormula and the nutrient converter, so every level converts reference
            // amounts against the main formula's reference nutrient.
            Func<double?, double?> convertRefValueFromBase = value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value);

            // The parent entry is null only at the top, where formula equals mainFormula and the
            // branch that reads the parent is not taken.
            CalculatePreviousSolutionVisualAmountsRecursive(mainFormula, mainFormula, null, unitConverterComposition, convertRefValueFromBase);

            // Feeding-rate values are refreshed only for recipes, and only after all composition
            // levels are visualized.
            if (mainFormula is Recipe mainRecipe)
            {
                RecipeFeedingRateHelper.CalculateFeedingRateVisualPreviousSolutionValues(mainRecipe);
            }
        }

        /// <summary>
        /// Depth-first walk. Each entry gets its visual values, and a recipe-base entry then
        /// recurses into its sub-recipe with itself as parent. Because the parent's "Main" fields
        /// are written before the recursive call, children can scale them by their own share.
        /// </summary>
        private void CalculatePreviousSolutionVisualAmountsRecursive(
            Formula mainFormula,
            Formula formula,
            CompositionValue parentCompositionValue,
            UnitConverterComposition unitConverterComposition,
            Func<double?, double?> convertRefValueFromBase)
        {
            // Same main-formula factor as in CalculatePreviousSolutionAmounts, applied here as a
            // multiplier instead of a divisor.
            double? factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
            double currentDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);

            foreach (var compositionValue in formula.Composition)
            {
                // The visual percentages are computed first because both branches below read them.
                compositionValue.PreviousSolutionVisualAmountPercentage = compositionValue.PreviousSolutionAmountPercentage * currentDisplayFactor;
                compositionValue.PreviousSolutionVisualAmountPercentageDM = compositionValue.PreviousSolutionAmountPercentageDM * currentDisplayFactor;
                compositionValue.PreviousSolutionVisualAmountPercentageRef = compositionValue.PreviousSolutionAmountPercentageRef * currentDisplayFactor;

                // At main level, or for a concentrate, the "Main" values come straight from the
                // entry's own base amounts.
                if (formula.Id == mainFormula.Id || formula.IsConcentrate)
                {
                    compositionValue.PreviousSolutionVisualAmountAbsoluteMain = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.PreviousSolutionAmountAbsoluteMain) * factor;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.PreviousSolutionAmountAbsoluteDMMain) * factor;
                    // The reference amount uses the captured converter instead of the composition
                    // unit converter.
                    compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain = convertRefValueFromBase(compositionValue.PreviousSolutionAmountAbsoluteRefMain);
                    compositionValue.PreviousSolutionVisualAmountPercentageMain = compositionValue.PreviousSolutionVisualAmountPercentage;
                    compositionValue.PreviousSolutionVisualAmountPercentageDMMain = compositionValue.PreviousSolutionVisualAmountPercentageDM;
                    compositionValue.PreviousSolutionVisualAmountPercentageRefMain = compositionValue.PreviousSolutionVisualAmountPercentageRef;
                }
                else
                {
                    // Scales the parent's main-level amount by this entry's share. Example: parent
                    // visual absolute main 200, child visual percentage 25, display factor 100
                    // gives 200 * 25 / 100 = 50.
                    compositionValue.PreviousSolutionVisualAmountAbsoluteMain = parentCompositionValue.PreviousSolutionVisualAmountAbsoluteMain * compositionValue.PreviousSolutionVisualAmountPercentage / currentDisplayFactor;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain = parentCompositionValue.PreviousSolutionVisualAmountAbsoluteDMMain * compositionValue.PreviousSolutionVisualAmountPercentageDM / currentDisplayFactor;
                    compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain = parentCompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain * compositionValue.PreviousSolutionVisualAmountPercentageRef / currentDisplayFactor;
                    compositionValue.PreviousSolutionVisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(compositionValue.PreviousSolutionAmountAbsolute) * factor;
                    // The share of the parent times the parent's main percentage. Example: 25 /
                    // 100 * 40 = 10, so the child is 10% of the main formula.
                    compositionValue.PreviousSolutionVisualAmountPercentageMain = (compositionValue.PreviousSolutionVisualAmountPercentage / currentDisplayFactor) * parentCompositionValue.PreviousSolutionVisualAmountPercentageMain;
                    compositionValue.PreviousSolutionVisualAmountPercentageDMMain = (compositionValue.PreviousSolutionVisualAmountPercentageDM / currentDisplayFactor) * parentCompositionValue.PreviousSolutionVisualAmountPercentageDMMain;
                    compositionValue.PreviousSolutionVisualAmountPercentageRefMain = (compositionValue.PreviousSolutionVisualAmountPercentageRef / currentDisplayFactor) * parentCompositionValue.PreviousSolutionVisualAmountPercentageRefMain;
                }

                // The sub-recipe is looked up on mainFormula, so nested sub-recipes at any depth
                // are resolved from the main formula's collection.
                if (compositionValue.IsRecipeBase)
                {
                    RecipeBase subRecipe = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    CalculatePreviousSolutionVisualAmountsRecursive(mainFormula, subRecipe, compositionValue, unitConverterComposition, convertRefValueFromBase);
                }
            }
        }


        /// <summary>
        /// Remove all sub-recipes with factor 100%
        /// Calculate volumetric amount based on own weight of ingredients (volumetricAmount * amount (absolute) of own ingredient)
        /// Recalculate the volumetric amounts
        /// Calculate the differences between volumetric and given amont
        /// (Put difference divided by volumetric amount in strategy pattern (redist von extra percentage)
        /// </summary>
        public async Task RestoreRoundedWeight(Formula mainFormula, BatchPostProcessingIngredientPricelistData ingredientPricelistData = null, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            // One cache is reused for the evaporation and analysis steps below.
            var formulaCache = mainFormula.FormulaRelatedData.FormulaCache;

            // Remove sub-recipes with factor 100%. Factor 100% means, that there will be no extra percentages in recipe, which will need to be calculated into excipients
                FormulaHelper.ConvertSubRecipe2Concentrate(mainFormula, false);
                // Converting sub-recipes to concentrates lets the rounded weights be applied to
                // the main formula's flat composition alone. Concentrates are then removed from
                // IncludedSubRecipes so they are not processed as sub-recipes while flattened.
                mainFormula.IncludedSubRecipes.RemoveRange(mainFormula.IncludedSubRecipes.Where(x => x.IsConcentrate).ToList());

                // Calculate for each cv item the volumetric amount based on own weight
                var totalVisualRoundedWeight = mainFormula.Composition.Sum(x => x.VisualRoundedWeight ?? 0);
                // Null absolute amounts count as zero in both sums.
                var totalAbsolueAmout = mainFormula.Composition.Sum(x => x.AmountAbsolute ?? 0);

                // A zero total is replaced by 1, so the rounded weights are spread as if the total
                // absolute amount were 1.
                if (totalAbsolueAmout == 0)
                {
                    totalAbsolueAmout = 1;
                }

                foreach (var compositionValue in mainFormula.Composition)
                {
                    // The amount base follows the main formula's composition type, so AmountOnBase
                    // is read as absolute or as percentage accordingly.
                    if (mainFormula.HasAbsoluteComposition)
                    {
                        compositionValue.AmountBaseName = Domain.NorrorelEnums.BestmixAmountBase.Absolute.Name;
                    }
                    else
                    {
                        compositionValue.AmountBaseName = Domain.NorrorelEnums.BestmixAmountBase.Percentage.Name;
                    }
                    // Distributes the total absolute amount by rounded weight. Example: rounded
                    // weights 30 and 70 with total absolute 1000 give 300 and 700. If all rounded
                    // weights are zero, the entry keeps its current absolute amount.
                    compositionValue.AmountOnBase = totalVisualRoundedWeight != 0 ? compositionValue.VisualRoundedWeight / totalVisualRoundedWeight * totalAbsolueAmout : compositionValue.AmountAbsolute;
                }

                // change back from concentrate to recipe
                await _formulaHelper.ConvertConcentrate2SubRecipe(mainFormula);

                // Absolute amounts must be recomputed from the new AmountOnBase values after the
                // sub-recipe structure is restored and before prices and analysis use them.
                await CalculateAmountsAbsolute(mainFormula);

                // The evaporation factor is applied only when the main formula has evaporation
                // set, and only after absolute amounts are recalculated.
                if (mainFormula.HasEvaporationTill)
                {
                    // Apply moisture, evaporation or compensation factor over main formula
                    await new FormulaHelper(_businessServices).SetEvaporationFactor(mainFormula, mainFormula, formulaCache);
                }

                // Price data is updated before prices are calculated. The optional price-list data
                // is passed through unchanged.
                var calculatePriceHelper = new FormulaCalculatePricesHelper(_businessServices);
                await calculatePriceHelper.UpdatePriceData(mainFormula, true, ingredientPricelistData);
                await calculatePriceHelper.CalculatePrices(mainFormula, true, false);

                // Ingredient analysis is gathered from the new composition before the formula
                // analysis runs. The visualization step comes last, so it displays the final
                // amounts.
                await GetIngredientAnalysisFromComposition(mainFormula, formulaCache);
                await _formulaHelper.CalculateAnalysis(mainFormula, formulaCache: formulaCache, calculateAnalysisMode: FormulaHelper.CalculateAnalysisMode.Needed,
                    doubleTypesDelegates: doubleTypesDelegates);
                await new FormulaVisualizeDataHelper(_businessServices).VisualizeAllData(mainFormula, null, null, true);
        }

        /// <summary>
        /// This method sets the visual absolute main amount and recalculates all absolute amounts in all recipes
        /// </summary>
        /// <param name="mainFormula"> Main formula and only main formula (Makes no sense, if this is a sub formula) </param>
        /// <param name="formula"> Formula wit composition, containing the compositionValue of materialTypedId</param>
        /// <param name="materialTypedId">Material to be set</param>
        /// <param name="isConcentrate">Is material a concentrate</param>
        /// <param name="fieldnameOriginal">VisualAmountAbsoluteMain</param>
        /// <param name="value">New value</param>
        /// <param name="correctWeight">Correct lot size and total absolute (true in WPF, false in Web-Results -> where lost size and total absolute will be only changed by unitory)</param>
        /// <param name="correctOwnWeight">Correct own weight (true in recipe, False in result)</param>
        /// <returns></returns>
        public async Task SetVisualAmountAbsoluteMain(Formula mainFormula, Formula formula, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldnameOriginal, double? value, bool correctWeight = true, bool correctOwnWeight = true)
        {
            // A null input is treated as clearing the amount to zero.
            if (!value.HasValue)
            {
                value = 0;
            }

            // An entry missing from the formula's composition is created and added, so the edit
            // always has an entry to write to.
            var compositionValue = formula.Composition.Find(materialTypedId, isConcentrate);
            if (compositionValue == null)
            {
                compositionValue = new CompositionValue(materialTypedId, isConcentrate);
                formula.Composition.Add(compositionValue);
            }

            // The main formula, and any sub-formula that is not percentual, store the edited
            // amount as an absolute base. Percentual sub-formulas store it as a percentage base
            // instead.
            if (FormulaHelper.IsMainFormula(mainFormula, formula) || (formula != mainFormula && !formula.IsPercentual))
            {
                // The edited field picks the variant: dry matter, reference nutrient (only when
                // the formula shares the main formula's reference nutrient), or plain absolute.
                compositionValue.AmountBaseName = fieldnameOriginal == "VisualAmountAbsoluteDMMain"
                    ? BestmixAmountBase.AbsoluteOnDryMatter.Name
                    : fieldnameOriginal == "VisualAmountAbsoluteRefMain" && formula.ReferenceNutrientId == mainFormula.ReferenceNutrientId
                        ? BestmixAmountBase.AbsoluteOnReferenceNutrient.Name
                        : BestmixAmountBase.Absolute.Name;
            }
            else
            {
                // Same field mapping as above, using the percentage bases.
                compositionValue.AmountBaseName = fieldnameOriginal == "VisualAmountAbsoluteDMMain"
                    ? BestmixAmountBase.PercentageOnDryMatter.Name
                    : fieldnameOriginal == "VisualAmountAbsoluteRefMain" && formula.ReferenceNutrientId == mainFormula.ReferenceNutrientId
                        ? BestmixAmountBase.PercentageOnReferenceNutrient.Name
                        : BestmixAmountBase.Percentage.Name;
            }

            // Totals are captured before any amount changes so that CorrectWeight can compare
            // against them. They stay null when weight correction is off or the formula is not
            // absolute.
            double? previousTotal = null;
            double? previousMainTotal = null;
            if (correctWeight)
            {
                if (formula.HasAbsoluteComposition)
                {
                    previousTotal = CalculateAmountAbsoluteTotal(mainFormula, formula);
                }

                if (mainFormula.HasAbsoluteComposition)
                {
                    previousMainTotal = CalculateAmountAbsoluteTotal(mainFormula, mainFormula);
                }
            }

            // Calculate the difference to old visual absolute main value
            var delta = value - (compositionValue.VisualAmountAbsoluteMain ?? 0);

            // Set new visual absolute main value
            compositionValue.VisualAmountAbsoluteMain = value;

            // Calculate new absolute value
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

            // Receives the sub-recipe path from UpdateVisualAmountAbsoluteMainValues. It stays
            // empty when that call is skipped.
            var currentRecipesPath = new List<NorrorelTypedId>();
            FlattenedCompositionValue changedCompositionValue = null;
            // Prefer to change main recipe instead of sub recipe (keep recipe-structure)
            // Except for absolute amounts. Otherwise we will calculate too much (already ok in main formula and the new value will be added on each level)
            if (!formula.HasAbsoluteComposition || formula != mainFormula)
            {
                var flatCompositionValues = GetFlattenedComposition(mainFormula);
                // The delta is applied against the flattened main composition, so the change can
                // land in a main-level entry and keep the recipe structure intact. Absolute main
                // formulas skip this step, because the new value is already set at main level and
                // would otherwise be added again at each level.
                changedCompositionValue = UpdateVisualAmountAbsoluteMainValues(mainFormula, formula.GetTypedId(), flatCompositionValues, delta, currentRecipesPath);
                if (changedCompositionValue != null)
                {
                    var factorMain = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
                    // Divides by the factor before converting to base, turning the updated visual
                    // main value into the entry's absolute amount.
                    changedCompositionValue.CompositionValue.AmountAbsolute = unitConverterComposition.ConvertValueFromUnitSystemToBase(changedCompositionValue.CompositionValue.VisualAmountAbsoluteMain / factorMain);
                    changedCompositionValue.CompositionValue.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, changedCompositionValue.CompositionValue.AmountAbsolute));
                }
            }

            // Calculation was not possible inside the recipe structure
            if (changedCompositionValue == null)
            {
                // Fallback when no entry in the structure took the change: the edited entry's
                // absolute amount is set directly from the new value.
                var factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
                var oldAmount = compositionValue.AmountAbsolute;
                compositionValue.AmountAbsolute = unitConverterComposition.ConvertValueFromUnitSystemToBase(value / factor);

                // Add excess from concentrate to binder
                if (formula.IsConcentrate)
                {
                    // The first concentrate entry of the main composition is treated as the
                    // binder.
                    var binder = mainFormula.Composition.FirstOrDefault(x => x.IsConcentrate);
                    if (binder != null)
                    {
                        // The binder absorbs the change. Example: old amount 10, new amount 15
                        // adds 5 to the binder; null amounts count as zero.
                        binder.AmountAbsolute = (binder.AmountAbsolute ?? 0) + (compositionValue.AmountAbsolute ?? 0) - (oldAmount ?? 0);
                        binder.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, binder.AmountAbsolute));
                    }
                }
            }

            // Each sub-recipe on the path recomputes its amounts from the main-level values, then
            // its visual amounts.
            foreach (var currentRecipesPathTypedId in currentRecipesPath)
            {
                RecipeBase currentSubRecipe = mainFormula.GetSubFormula(currentRecipesPathTypedId);
                await CalculateAmountFromVisualAmountAbsoluteMain(mainFormula, currentSubRecipe);
                await CalculateVisualAmountsFormula(mainFormula, currentSubRecipe);
            }

            // The main formula is always revisualized. The edited formula is also revisualized
            // when it is a sub-formula.
            await CalculateVisualAmountsFormula(mainFormula, mainFormula);
            if(formula != mainFormula) await CalculateVisualAmountsFormula(mainFormula, formula);

            if (correctWeight)
            {
                // Corrects totals against the amounts captured before the change. When
                // correctOwnWeight is false, the edited entry is passed in; otherwise null is
                // passed. The main formula is corrected as well when the edit was made in a
                // sub-formula.
                await CorrectWeight(mainFormula, formula, false, correctOwnWeight ? null :  compositionValue , previousTotal);
                if (!FormulaHelper.IsMainFormula(mainFormula, formula))
                {
                    await CorrectWeight(mainFormula, mainFormula, false, correctOwnWeight ? null : compositionValue, previousMainTotal);
                }
            }
        }
    }
}
