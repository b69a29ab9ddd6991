/*
 * Computes nutrient analyses for a formula and, when asked, for all its nested sub-formulas,
 * filling the full, ingoing, concentrate and basis analysis collections kept on each formula.
 * CalculateAnalysis orders the formulas so sub-formulas come before the main one and decides, per
 * formula, which composition subset feeds which analysis collection. It unmixes each composition
 * and passes it, with prepared sub-recipe analyses, to the composition calculator, then prunes
 * values that stayed empty. For the main formula it then copies concentrate values into the full
 * analysis and runs the price-per-reference-nutrient and concentrate ratio calculations. Small
 * static helpers supply the unmix validator, snap values to enzyme inclusion steps and reset
 * sub-optimal flags.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using System.Linq;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        /// <summary>
        /// Mutates the formulas it processes: it sets CalculateBasisAnalysis,
        /// BasisAnalysisNeededOnTop and DryMatterValue and rewrites their analysis collections. A
        /// Basis-mode call and a Needed-mode call therefore affect each other through those flags.
        /// The main formula is always processed; sub-formulas are processed only when recursive is
        /// true.
        /// </summary>
        public void CalculateAnalysis(Formula mainFormula, FormulaCache formulaCache, CompositionAnalysisCalculator compositionCalculator, AnalysisCalculatorData analysisCalculatorData, CalculateAnalysisMode calculateAnalysisMode = CalculateAnalysisMode.Needed, bool calculatePricePerReferenceNutrient = true, bool initializing = false, bool recursive = false, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            var formulas = new List<Formula> { mainFormula };
            if (recursive)
            {
                // Holds the ids of formulas already visited, so a sub-formula that includes one of
                // its ancestors does not recurse forever.
                var loopDetection = new HashSet<NorrorelTypedId>();

                // Depth-first walk that inserts each newly found sub-formula at the front. For
                // main -> A -> A1 the list becomes [A1, A, main], so nested formulas are
                // calculated before the formulas that include them.
                void IterateSubFormulas(Formula formula)
                {
                    loopDetection.Add(formula.GetTypedId());
                    foreach (var subFormula in formula.IncludedSubFormulas)
                    {
                        // Skips a sub-formula reached a second time, including one shared by two
                        // branches, so its own children are walked only once.
                        if (loopDetection.Contains(subFormula.GetTypedId())) continue;
                        if (!formulas.Contains(subFormula))
                            formulas.Insert(0, subFormula);
                        IterateSubFormulas(subFormula);
                    }
                }

                IterateSubFormulas(mainFormula);
            }

            // Evaluated once for the main formula only. When it holds, every formula in the loop
            // also gets its IngoingAnalysis calculated next to the full analysis.
            var formulateAsConcentrate = _businessServices.Context.Permissions.HasFeature(BestmixFeature.Food, false)
                && mainFormula is Recipe recipe
                && recipe.IncludedSubFormulas
                    .Append(recipe)
                    .Any(f => f.EvaporationFactor != 1);

            foreach (var formula in formulas)
            {
                Func<Formula, bool> identifyConcentrate;
                // Only the main formula, and only outside Basis mode, can switch on basis
                // calculation here; sub-formulas and Basis-mode passes never do.
                if (formula != mainFormula || calculateAnalysisMode == CalculateAnalysisMode.Basis)
                    identifyConcentrate = _ => false;
                else
                    identifyConcentrate = x => x.FormulateAsConcentrate && !x.CalculateBasisAnalysis;

                var concentrateNeeded = false;
                var calculateAnalysisCompositionAndAnalysisValueTypesCollection =
                    new List<(IEnumerable<CompositionValue> CompositionValues, List<(AnalysisValueCollection AnalysisValues, FoodAnalysisType AnalysisType)> AnalysisValueTypes)>();

                // Needed mode always recalculates the full analysis from the whole composition. A
                // concentrate formula also gets a separate pass over only its concentrate lines,
                // which fills ConcentrateAnalysis.
                if (calculateAnalysisMode == CalculateAnalysisMode.Needed)
                {
                    var analysisValueTypesList = new List<(AnalysisValueCollection AnalysisValues, FoodAnalysisType AnalysisType)>();
                    analysisValueTypesList.Add((formula.Analysis, FoodAnalysisType.full));
                    if (formulateAsConcentrate)
                    {
                        analysisValueTypesList.Add((formula.IngoingAnalysis, FoodAnalysisType.ingoing));
                    }

                    calculateAnalysisCompositionAndAnalysisValueTypesCollection.Add((formula.Composition, analysisValueTypesList));
                    if (formula.FormulateAsConcentrate)
                    {
                        calculateAnalysisCompositionAndAnalysisValueTypesCollection.Add((formula.Composition.Where(x => x.IsConcentrate),
                            new List<(AnalysisValueCollection AnalysisValues, FoodAnalysisType AnalysisType)>
                            {
                                (formula.ConcentrateAnalysis, FoodAnalysisType.full)
                            }));
                        concentrateNeeded = true;
                    }
                }

                // On the first visit BasisAnalysisNeededOnTop is null and both flags become true.
                // Later visits copy the remembered flag back into CalculateBasisAnalysis.
                if (identifyConcentrate(formula))
                {
                    if (formula.BasisAnalysisNeededOnTop == null)
                        formula.BasisAnalysisNeededOnTop = formula.CalculateBasisAnalysis = true;
                    else
                        formula.CalculateBasisAnalysis = formula.BasisAnalysisNeededOnTop.Value;
                }

                // In Basis mode the basis analysis is calculated only when it was not already
                // flagged; in Needed mode only when it was flagged. Either way the flag is then
                // set so later passes see it as done.
                if ((calculateAnalysisMode == CalculateAnalysisMode.Basis && !formula.CalculateBasisAnalysis) ||
                    (calculateAnalysisMode == CalculateAnalysisMode.Needed && formula.CalculateBasisAnalysis))
                {
                    // Basis analysis uses only the non-concentrate composition lines.
                    calculateAnalysisCompositionAndAnalysisValueTypesCollection.Add((
                        formula.Composition.Where(x => !x.IsConcentrate),
                        [(formula.BasisAnalysis, FoodAnalysisType.full)]
                    ));
                    formula.CalculateBasisAnalysis = true;
                }

                foreach (var (compositionValues, analysisValueTypes) in calculateAnalysisCompositionAndAnalysisValueTypesCollection)
                {
                    // The validator lets every non-product line through but rejects historical
                    // products, which are supplied to the calculator below through
                    // recipesWithAnalysisAnalysisValues.
                    var compositionValuesWithCustomerSites = UnmixComposition(mainFormula, formula, false, compositionValues,
                        unmixRecipeBaseValidator: UnmixRecipeBaseValidator);

                    if (formula.HasFeedingRate && !formula.HasAbsoluteComposition)
                    {
                        // Scales the composition from the main formula's total to the feeding
                        // rate, e.g. a total of 1000 and a feeding rate of 250 give a factor of
                        // 0.25. This runs once per composition, so every analysis target on the
                        // same list (ingoing after full) sees it scaled once.
                        var factor = (formula.FeedingRate / mainFormula.TotalWeight);
                        compositionValuesWithCustomerSites.ForEach(x =>
                        {
                            x.Value = x.Value * factor;
                            x.ValueOutgoing = x.ValueOutgoing * factor;
                        });
                    }

                    foreach (var (analysisValues, analysisValueType) in analysisValueTypes)
                    {
                        // A total is given only for absolute, concentrate or feeding-rate formulas
                        // and is the sum of outgoing values after any feeding-rate scaling.
                        // Otherwise it is null and HasAnalysis receives no total.
                        var totalValue = formula.HasAbsoluteComposition || formula.FormulateAsConcentrate || formula.HasFeedingRate
                            ? compositionValuesWithCustomerSites.Sum(x => x.ValueOutgoing)
                            : (double?)null;
                        var hasAnalysis = new HasAnalysis(formula.AnalysisBase, formula.PerBaseForAnalysisUnit,
                            totalValue, formula.ReferenceNutrientBase, formula.ReferenceNutrientId, formula.ReferenceNutrientValue,
                            formula.Density, analysisValues);
                        if (formula is IHasPremixOption recipeWithPremixOption)
                            hasAnalysis.MapFromIHasPremixOptionEntity(recipeWithPremixOption);
                        // Collects historical sub-products and sub-recipes that allow manual
                        // analysis, then splits them on HasAbsoluteComposition. The first group
                        // gets a normalised analysis below; the second group's analyses are passed
                        // through unchanged.
                        var (hasAnalysisWithCompositionOnly, recipesWithAnalysis) = formula.IncludedSubProducts
                            .Where(x => x.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name)
                            .OfType<Formula>()
                            .Concat(formula.IncludedSubRecipes.Where(x => x.AllowManualAnalysis))
                            .ToList()
                            .Partition(x => x.HasAbsoluteComposition);

                        var recipesWithAnalysisAnalysisValues = recipesWithAnalysis.ToDictionary(x => x.GetTypedId(), x => x.Analysis);

                        if (hasAnalysisWithCompositionOnly.Any())
                        {
                            var systemSettings = new ApplicationSettings(_businessServices.Context);
                            // A missing system nutrient id falls back to the default id. Lookups
                            // that find nothing then count as 0 in the sum below.
                            var ds = systemSettings.SystemNutrientDryMatterId ?? default;
                            var h2o = systemSettings.SystemNutrientMoistureId ?? default;
                            foreach (var hasAnalysisWithCompositionOnlyFormula in hasAnalysisWithCompositionOnly)
                            {
                                var dsValue = hasAnalysisWithCompositionOnlyFormula.Analysis.GetByNutrientId(ds)?.PersistedValue ?? 0;
                                var h2oValue = hasAnalysisWithCompositionOnlyFormula.Analysis.GetByNutrientId(h2o)?.PersistedValue ?? 0;
                                // Divides every nutrient by dry matter plus moisture. For example,
                                // 88 + 12 = 100, so a stored value of 20 becomes 0.2.
                                var dmh2o = dsValue + h2oValue;
                                // When neither value is present the divisor becomes 1, so the
                                // analysis is copied unchanged instead of being divided by zero.
                                if (dmh2o == 0) dmh2o = 1;
                                var newAnalysis = new AnalysisValueCollection();
                                foreach (var x in hasAnalysisWithCompositionOnlyFormula.Analysis)
                                {
                                    newAnalysis.Add(new AnalysisValue
                                    {
                                        NutrientId = x.NutrientId,
                                        PersistedValue = x.PersistedValue / dmh2o
                                    });
                                }
                                recipesWithAnalysisAnalysisValues.Add(hasAnalysisWithCompositionOnlyFormula.GetTypedId(), newAnalysis);
                            }
                        }
                        compositionCalculator.CalculateAnalysis(hasAnalysis, compositionValuesWithCustomerSites, formulaCache, analysisCalculatorData,
                            formula.IngredientOverlays, formula.IngredientsCache?.IngredientAnalysisValuesCache,
                            recipesWithAnalysisAnalysisValues,
                            analysisValueType, doubleTypesDelegates);

                        // After calculation, drops every value on which all six absolute and
                        // supply fields are still null, meaning the calculator produced nothing
                        // for that nutrient.
                        analysisValues.RemoveRange(analysisValues
                            .Where(x => x.ValueAbsolute == null && x.ReferenceValueAbsolute == null && x.PreviousSolutionValueAbsolute == null &&
                                        x.SupplyValueAbsolute == null && x.SupplyValueOnProduct == null && x.SupplyValueOnDryMatter == null)
                            .ToList());
                        // Only the full analysis pass updates DryMatterValue; the ingoing,
                        // concentrate and basis passes leave it alone.
                        if (analysisValues == formula.Analysis)
                        {
                            formula.DryMatterValue = hasAnalysis.DryMatterValue;
                        }
                    }
                }

                if (formula == mainFormula)
                {
                    if (concentrateNeeded)
                    {
                        // Inner join on NutrientId, so only nutrients present in both the full and
                        // the concentrate analysis receive a concentrate value.
                        mainFormula.Analysis.Join(formula.ConcentrateAnalysis,
                                x => x.NutrientId,
                                x => x.NutrientId,
                                (totalAnalysisValue, concentrateAnalysisValue) => new
                                {
                                    totalAnalysisValue,
                                    concentrateAnalysisValue
                                })
                            .ForEach(x =>
                            {
                                x.totalAnalysisValue.ValueInConcentrate = x.concentrateAnalysisValue.ValueOnProduct;
                                x.totalAnalysisValue.DisplayValueInConcentrate = x.concentrateAnalysisValue.DisplayValueOnProduct;
                            });

                        // Nutrients the join did not reach get a null value and an empty display
                        // value, so each full analysis entry ends up with a non-null display
                        // object.
                        mainFormula.Analysis.Where(x => x.DisplayValueInConcentrate == null).ToList().ForEach(x =>
                        {
                            x.ValueInConcentrate = null;
                            x.DisplayValueInConcentrate = new AnalysisDisplayValue();
                        });

                    }

                    if (calculatePricePerReferenceNutrient)
                    {
                        var calculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices);
                        calculatePricesHelper.CalculatePricePerReferenceNutrient(mainFormula, formula, initializing, analysisCalculatorData.UnitConverter, updatePricesOnTop: true);
                    }
                    // Runs after the prices are calculated and only for the main formula.
                    CalculateConcentrateRatios(formula, analysisCalculatorData);
                }
            }

            // Reaches only second-level sub-products, the sub-products of the main formula's
            // sub-products, and gives them the main formula's basis unit.
            mainFormula.IncludedSubProducts.ForEach(x => x.IncludedSubProducts.ForEach(y => y.BasisUnitId = mainFormula.BasisUnitId));
        }

        /// <summary>
        /// Returns true for non-product lines. A product line passes only if its sub-formula, cast
        /// to Product, does not use the historical analysis option.
        /// </summary>
        public static bool UnmixRecipeBaseValidator(Formula mainFormula, CompositionValue recipeBaseCompositionValue)
        {
            if (!recipeBaseCompositionValue.IsProduct) return true;
            return ((Product)mainFormula.GetSubFormula(recipeBaseCompositionValue.MaterialTypedId)).UseAnalysisOptionName != BestmixProductMasterUseOption.Historical.Name;
        }

        private void CalculateConcentrateRatios(Formula formula, AnalysisCalculatorData analysisCalculatorData)
        {
            // Skips creating the calculator when there are no ratio constraints.
            if (formula.ConcentrateRatioConstraints != null && formula.ConcentrateRatioConstraints.Any())
            {
                var calculator = new ConcentrateRatiosCalculator(_businessServices);
                calculator.CalculateConcentrateRatios(formula, analysisCalculatorData);
            }
        }

        /// <summary>
        /// Snaps a value to the nearest configured enzyme inclusion amount, but only for
        /// enzyme-on-inclusion-rate constraints that have a model. All other constraints return the
        /// value unchanged, null included.
        /// </summary>
        public static double? NearestEnzymeInclusionStep(MaterialConstraint materialConstraint, double? value)
        {
            if (materialConstraint.IsEnzymeOnInclusionRate && materialConstraint.EnzymeModel != null)
            {
                // A null or zero value becomes 0, and so does a model with no non-null amounts.
                // With rates 100, 200 and 400 and a value of 260, the distances are 160, 60 and
                // 140, so the result is 200. On a tie, OrderBy keeps list order and the earlier
                // rate wins.
                value = value.GetValueOrDefault() != 0 ? materialConstraint.EnzymeModel.EnzymeInclusionRates.Where(x => x.Amount != null).OrderBy(x => Math.Abs(x.Amount.Value - value.Value)).FirstOrDefault()?.Amount ?? 0 : 0;
            }

            return value;
        }

        public void ResetSubOptimal(List<Formula> formulas)
        {
            var systemNutrientDryMatterId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;
            foreach (var formula in formulas)
            {
                // Non-ration formulas always allow a sub-optimal dry matter constraint; rations
                // follow the application setting.
                bool allowSuboptimalDM = formula is Ration ? _businessServices.ApplicationSettings.RationAllowSuboptimalDM : true;
                // Every constraint whose Id differs from the dry-matter id becomes sub-optimal.
                // The dry-matter constraint becomes sub-optimal only when allowSuboptimalDM is
                // true.
                formula.NutrientConstraints.ForEach(x => x.SubOptimal = (x.Id != systemNutrientDryMatterId) || allowSuboptimalDM);
            }
        }
    }
}
