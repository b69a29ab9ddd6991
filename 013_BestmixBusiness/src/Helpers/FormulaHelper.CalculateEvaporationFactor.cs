/*
 * Computes and stores a formula's evaporation factor and returns its dry-matter fraction scaled by
 * that factor. It recurses into recipe-base sub formulas, so each nested formula's factor is set
 * before its parent uses it. Dry matter comes from the analyses list, matched by ingredient id and
 * weighted by each composition value's absolute amount. When asked, a percentual formula's amounts
 * are rescaled to the new factor while ingredients that do not evaporate stay fixed. Sub formulas
 * whose factor changed are then flagged on the main formula.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Helpers;
using Jaldatia.EquationKeywordParser.Helpers;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        /// <summary>
        /// Recursive calls pass the same main formula, analyses, nutrient id and adjust flag, but
        /// always ask to keep non-evaporated amounts.
        /// </summary>
        public async Task<double> CalculateEvaporationFactor(Formula mainFormula, Formula formula, List<IngredientAnalysisValues> analyses, int? systemNutrientDryMatterId, bool adjustComposition, bool keepNonEvaporatedAmounts)
        {
            // Products get no evaporation, so 0 is returned and nothing on the formula is changed.
            if (mainFormula is Product)
                return 0d;

            double dryMatterTotal = 0d;
            double amountTotal = 0d;
            foreach (var compositionValue in formula.Composition)
            {
                double dryMatter = 0d;
                if (compositionValue.IsRecipeBase)
                {
                    // For a recipe base, the sub formula's own result is used as its dry matter,
                    // which is its dry-matter fraction times its factor; a sub formula that is not
                    // found counts as zero.
                    var subFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    if (subFormula != null)
                        dryMatter = await this.CalculateEvaporationFactor(mainFormula, subFormula, analyses, systemNutrientDryMatterId, adjustComposition, true);
                }
                else if (systemNutrientDryMatterId.HasValue)
                {
                    // Uses the first analysis for this ingredient id; a missing analysis, nutrient
                    // or value gives 0.
                    dryMatter = analyses.FirstOrDefault(a => a.IngredientId == compositionValue.Id)?.Analysis?.GetByNutrientId(systemNutrientDryMatterId.Value)?.PersistedValue ?? 0d;
                }

                // Without a dry-matter nutrient id, dryMatterTotal stays 0, so the method returns
                // 0 and a till-based evaporation falls back to factor 1.
                if (systemNutrientDryMatterId.HasValue)
                    dryMatterTotal += compositionValue.AmountAbsolute.GetValueOrDefault() * dryMatter;
                amountTotal += compositionValue.AmountAbsolute.GetValueOrDefault();
            }

            // Kept to derive the rescale ratio and to detect a change at the end.
            var previousEvaporationFactor = formula.EvaporationFactor;
            // For the till case, amounts 60 and 40 with dry matter 0.9 and 0.5 give 74 / 100 =
            // 0.74 as the average passed to the helper.
            if (formula.HasEvaporation)
                formula.EvaporationFactor = EvaporationFactorHelper.EvaporationFactor((IHasEvaporation)formula);
            else if (formula.HasEvaporationTill && amountTotal != 0d && dryMatterTotal != 0d)
                formula.EvaporationFactor = EvaporationFactorHelper.EvaporationFactor((IHasEvaporation)formula, dryMatterTotal / amountTotal);
            else
                formula.EvaporationFactor = 1d;

            if (adjustComposition && formula.IsPercentual && amountTotal != 0d)
            {
                // With no fixed items, every amount is multiplied by this ratio: a previous factor
                // of 1.0 and a new one of 1.25 scale 40 to 50.
                var factor = formula.EvaporationFactor / previousEvaporationFactor;
                if (factor != 1d)
                {
                    var notEvaporatedComposition = new HashSet<CompositionValue>();
                    double notEvaporatedTotal = 0d;
                    double evaporatedTotal = 0d;
                    foreach (var compositionValue in formula.Composition)
                    {
                        var evaporate = false;
                        if (compositionValue.IsIngredient)
                        {
                            var ingredient = mainFormula.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(compositionValue.Id);
                            // Ingredients not found in the cache count as evaporating.
                            evaporate = ingredient?.Evaporate ?? true;
                        }
                        else if (compositionValue.IsRecipeBase)
                        {
                            var evaporationMethodName = ((Formula)mainFormula.GetSubFormula(compositionValue.MaterialTypedId))?.EvaporationMethodName;
                            // A recipe base is scaled only when its evaporation method includes
                            // main recipe evaporation.
                            evaporate = evaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporation.Name
                                        || evaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name
                                        || evaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name;
                        }

                        if (!evaporate && keepNonEvaporatedAmounts)
                        {
                            notEvaporatedComposition.Add(compositionValue);
                            notEvaporatedTotal += compositionValue.AmountAbsolute.GetValueOrDefault();
                        }
                        else
                        {
                            evaporatedTotal += compositionValue.AmountAbsolute.GetValueOrDefault();
                        }
                    }

                    if (notEvaporatedComposition.Any())
                    {
                        // If no evaporating amount could absorb the change, the fixed items are
                        // released and all amounts scale by the plain ratio.
                        if (evaporatedTotal == 0d)
                        {
                            notEvaporatedComposition.Clear();
                        }
                        else
                        {
                            if (notEvaporatedComposition.Count == formula.Composition.Count)
                            {
                                // The floater is looked up by type, id and concentrate flag, or
                                // else is the largest amount, and it is allowed to scale.
                                var floater = formula.Composition.Find(formula.FloaterTypeName, formula.FloaterId.GetValueOrDefault(), formula.FloaterIsConcentrate)
                                              ?? formula.Composition.OrderByDescending(c => c.AmountAbsolute).FirstOrDefault();
                                if (floater != null)
                                    notEvaporatedComposition.Remove(floater);
                                else
                                    notEvaporatedComposition.Clear();
                            }

                            if (notEvaporatedComposition.Any())
                                factor = (formula.EvaporationFactor - notEvaporatedTotal) / evaporatedTotal;
                        }
                    }

                    foreach (var compositionValue in formula.Composition.Where(c => !notEvaporatedComposition.Contains(c)))
                        compositionValue.AmountAbsolute *= factor;

                    if (notEvaporatedComposition.Any())
                        new FormulaCalculateCompositionAmountsHelper(this._businessServices, this).CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, formula, (UnitConverterComposition)null);
                }
            }

            // Only sub formulas are flagged on the main formula, by their typed id.
            if (formula.EvaporationFactor != previousEvaporationFactor && !IsMainFormula(mainFormula, formula))
                mainFormula.SetChangedSubFormula(formula.GetTypedId(), false);

            // With the 0.74 example and a factor of 1, the result is 0.74; an empty or all-zero
            // composition returns 0.
            return amountTotal == 0d ? 0d : dryMatterTotal / amountTotal * formula.EvaporationFactor;
        }
    }
}
