/*
 * Works out the dry-matter and reference-nutrient content of a material within a formula, and
 * fills the display amounts of a formula after its composition is known. The first
 * GetDryMatterAndReference builds a composition for the material, which is either a single
 * ingredient line or the unmixed sub-formula. It loads the ingredient analyses for that
 * composition and passes them to the overload that takes analyses, then converts the reference
 * value for display. That overload either reads the ingredient's own analysis values or, for a
 * formula, weights each line's values by its share of the total, recursing into recipe-base lines.
 * CalculateVisualAmountsMain loads analyses and unit converters and runs a longer overload that
 * fills the per-line visual amounts into a flattened list. It then sets the weight, volume and
 * amount totals on the formula, the dry-matter and reference percentages, and the feeding rates.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Returns dry matter as Item1 and reference as Item2. Both stay 0 when no system
        /// dry-matter nutrient is configured and the main formula has no valid reference nutrient
        /// and value, so no analysis is loaded in that case.
        /// </summary>
        public async Task<Tuple<double, double>> GetDryMatterAndReference(Formula mainFormula,
                                                                          NorrorelTypedId formulaTypedId,
                                                                          NorrorelTypedId materialTypedId)
        {
            var dryMatter = 0d;
            var reference = 0d;

            if (_systemNutrientDryMatterId.HasValue || mainFormula.HasValidReferenceNutrientAndValue)
            {
                // This formula supplies the customer and site used for the single-ingredient line,
                // and it is the formula unmixed otherwise.
                var formula = mainFormula.GetSelfOrSubFormula(formulaTypedId);

                List<CompositionValueWithCustomerSite> formulaComposition;
                // For an ingredient, the composition is one line of value 1 at the formula's
                // customer and site, so the analysis covers just that ingredient.
                if (materialTypedId.IsIngredient())
                {
                    formulaComposition = new List<CompositionValueWithCustomerSite> {
                        new()
                        {
                            Id = materialTypedId.Id,
                            MaterialTypeName = BestmixDomainType.Ingredient.Name,
                            CustomerId = formula.CustomerId,
                            SiteId = formula.SiteId,
                            Value = 1
                        }
                    };
                }
                else
                {
                    // The helper is constructed before UnmixComposition and Restore is called
                    // right after it, so whatever it sets up applies only around the unmix.
                    var includedFormulaHelper = new IncludedFormulaHelper(mainFormula, formula);
                    formulaComposition = _formulaHelper.UnmixComposition(mainFormula, formula);
                    includedFormulaHelper.Restore();
                }

                // Enzyme raises are applied, but ratios and sums are skipped because only the
                // dry-matter and reference nutrients are read from the result.
                var analysis = await GetIngredientAnalysisFromComposition(mainFormula,
                                                                          formulaComposition,
                                                                          mainFormula.FormulaRelatedData.FormulaCache,
                                                                          applyEnzymeRaises: true,
                                                                          materialTypedId,
                                                                          calculateRatios: false,
                                                                          calculateSums: false);
                // The overload below reads or weights the analysis values; this method only adds
                // the display conversion of the reference.
                var calculation = await GetDryMatterAndReference(mainFormula,
                                                                 formulaTypedId,
                                                                 materialTypedId,
                                                                 analysis);
                dryMatter = calculation.Item1;
                reference = calculation.Item2;
                // Only the reference is rescaled, and only when it is non-zero; the dry-matter
                // value is returned as the analysis overload gave it.
                if (mainFormula.HasValidReferenceNutrientAndValue && reference != 0)
                {
                    // A relative composition divides by the main formula's display factor, while
                    // an absolute one is converted from the composition unit system to base.
                    // Either way, the next step converts from base to the reference display unit.
                    if (!mainFormula.HasAbsoluteComposition)
                        reference /= _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
                    else
                    {
                        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
                        reference = unitConverterComposition.ConvertValueFromUnitSystemToBase(reference)!.Value;
                    }

                    // The converter function is built once here and applied straight away to the
                    // single reference value.
                    reference = (await ConvertReferenceValueFromBase(mainFormula))(reference)!.Value;
                }
            }

            return new Tuple<double, double>(dryMatter, reference);
        }

        /// <summary>
        /// Builds the nutrient converter once and returns a closure that captures it, so callers
        /// can convert many reference values without rebuilding it.
        /// </summary>
        public async Task<Func<double?, double?>> ConvertReferenceValueFromBase(Formula mainFormula)
        {
            // ReSharper disable once InconsistentNaming
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
            // The main formula is captured too, so every call converts relative to that formula's
            // reference settings.
            return value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value);
        }

        /// <summary>
        /// Same pattern as above, but the closure also takes the nutrient id, so one converter
        /// serves values of different nutrients.
        /// </summary>
        public async Task<Func<int, double?, double?>> ConvertNutrientValueFromBase(Formula mainFormula)
        {
            // ReSharper disable once InconsistentNaming
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
            return (nutrientId, value) => FormulaCompositionDisplayHelper.ConvertNutrientValueFromBase(mainFormula, nutrientId, unitConverterNutrient, value);
        }

        /// <summary>
        /// The three MaterialConstraintFactor overloads only forward to
        /// FormulaCompositionDisplayHelper. They differ in the kind of constraint type they accept;
        /// the extra kind also needs its type name.
        /// </summary>
        public double MaterialConstraintFactor(Formula mainFormula,
                                               Formula formula,
                                               BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType,
                                               Func<double?, double?> convertReferenceValueFromBase,
                                               UnitConverterComposition unitConverterComposition)
        {
            return FormulaCompositionDisplayHelper.MaterialConstraintFactor(mainFormula, formula, bestmixFormulaMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
        }

        public double MaterialConstraintFactor(Formula mainFormula,
                                               Formula formula,
                                               BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaConsolidatedMaterialConstraintType,
                                               Func<double?, double?> convertReferenceValueFromBase,
                                               UnitConverterComposition unitConverterComposition)
        {
            return FormulaCompositionDisplayHelper.MaterialConstraintFactor(mainFormula, formula, bestmixFormulaConsolidatedMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
        }

        public double MaterialConstraintFactor(Formula mainFormula,
                                               Formula formula,
                                               string extraConstraintTypeName,
                                               BestmixFormulaExtraMaterialConstraintType bestmixFormulaExtraMaterialConstraintType,
                                               Func<double?, double?> convertReferenceValueFromBase,
                                               UnitConverterComposition unitConverterComposition)
        {
            return FormulaCompositionDisplayHelper.MaterialConstraintFactor(mainFormula, formula, extraConstraintTypeName, bestmixFormulaExtraMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
        }

        /// <summary>
        /// The ingredient branch finds the analysis matching the material and the formula's
        /// customer and site, then takes the persisted values. A missing analysis, a missing
        /// nutrient value or a null persisted value leaves the result at 0.
        /// </summary>
        public async Task<Tuple<double, double>> GetDryMatterAndReference(Formula mainFormula,
                                                                          NorrorelTypedId formulaTypedId,
                                                                          NorrorelTypedId? materialTypedId,
                                                                          List<IngredientAnalysisValues> analyses)
        {
            var dryMatterMain = 0d;
            var referenceMain = 0d;

            if (materialTypedId is not null && materialTypedId.IsIngredient())
            {
                var formula = mainFormula.GetSelfOrSubFormula(formulaTypedId);
                var analysis = analyses.FirstOrDefault(x => x.MaterialTypedId == materialTypedId
                                                            && x.CustomerId == formula.CustomerId
                                                            && x.SiteId == formula.SiteId);
                if (analysis is not null)
                {
                    if (_systemNutrientDryMatterId.HasValue)
                    {
                        var analysisValue = analysis.Analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                        if (analysisValue is not null)
                            dryMatterMain = analysisValue.PersistedValue.GetValueOrDefault();
                    }

                    if (mainFormula.HasValidReferenceNutrientAndValue)
                    {
                        var analysisValue = analysis.Analysis.GetByNutrientId(mainFormula.ReferenceNutrientId!.Value);
                        if (analysisValue is not null)
                            referenceMain = analysisValue.PersistedValue.GetValueOrDefault();
                    }
                }
            }
            else
            {
                // In this branch the material id is treated as a formula id and overwrites
                // formulaTypedId, so recursive calls below pass the sub-formula's id as their
                // formula id.
                formulaTypedId = materialTypedId!;
                var formula = mainFormula.GetSelfOrSubFormula(formulaTypedId);

                // For an absolute composition each line's share is its amount over the total
                // divided by the evaporation factor. For example, with a total of 100, a factor of
                // 1 and a line of 60 at 88 dry matter, the line adds 88 × 0.6 = 52.8. Otherwise
                // the divisor is 1 and AmountAbsolute itself is taken as the share.
                var absoluteTotal = formula.HasAbsoluteComposition
                    ? CalculateAmountAbsoluteTotal(mainFormula, formula, null) / formula.EvaporationFactor
                    : 1;
                // Only analyses for the formula's customer and site are kept, keyed by material Id
                // alone. Two such analyses with the same Id would make ToDictionary throw.
                var analysesDic = analyses.Where(x => x.CustomerId == formula.CustomerId && x.SiteId == formula.SiteId)
                                          .ToDictionary(x => x.MaterialTypedId.Id, x => x.Analysis);
                foreach (var compositionValue in formula.Composition)
                {
                    // A value that stays null means this line adds nothing to that total. Lines
                    // that are neither ingredients nor recipe bases keep both values null.
                    double? dryMatterPercentage = null;
                    double? referencePercentage = null;
                    if (compositionValue.IsIngredient)
                    {
                        if (analysesDic.TryGetValue(compositionValue.Id, out var analysis))
                        {
                            if (_systemNutrientDryMatterId.HasValue)
                            {
                                var analysisValue = analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                                if (analysisValue is not null)
                                    dryMatterPercentage = analysisValue.PersistedValue;
                            }

                            if (mainFormula.HasValidReferenceNutrientAndValue)
                            {
                                var analysisValue = analysis.GetByNutrientId(mainFormula.ReferenceNutrientId!.Value);
                                if (analysisValue is not null)
                                    referencePercentage = analysisValue.PersistedValue;
                            }
                        }
                    }
                    else if (compositionValue.IsRecipeBase)
                    {
                        // A recipe-base line recurses to get the sub-formula's own weighted
                        // values, which are then weighted again by this line's share.
                        var dryMatterAndReference = await GetDryMatterAndReference(mainFormula,
                                                                                   formulaTypedId,
                                                                                   compositionValue.MaterialTypedId,
                                                                                   analyses);
                        dryMatterPercentage = dryMatterAndReference.Item1;
                        referencePercentage = dryMatterAndReference.Item2;
                    }

                    // Lines with a null or zero absolute amount are skipped, because they carry no
                    // share of the total.
                    if (compositionValue.AmountAbsolute is not null)
                    {
                        if (compositionValue.AmountAbsolute.Value != 0)
                        {
                            var factor = compositionValue.AmountAbsolute.Value / absoluteTotal;
                            if (dryMatterPercentage is not null)
                                dryMatterMain += dryMatterPercentage.Value * factor;

                            if (referencePercentage is not null)
                                referenceMain += referencePercentage.Value * factor;
                        }
                    }
                }
            }

            return new Tuple<double, double>(dryMatterMain, referenceMain);
        }


        /// <summary>
        /// Public entry that computes visual amounts for a formula. Dynamic nutrients decide which
        /// analysis extras are loaded, and afterwards every total and percentage shown on top of
        /// the formula is set from the filled amounts.
        /// </summary>
        public async Task CalculateVisualAmountsMain(Formula formula,
                                                     FormulaCache? formulaCache,
                                                     bool isMainFormula = true)
        {
            var dynamicNutrients = GetDynamicNutrients(formula, isMainFormula, _businessServices);

            // Ratios and sums are calculated only when the dynamic nutrients contain them.
            var analyses = await GetIngredientAnalysisFromComposition(
                                                                      formula,
                                                                      formulaCache,
                                                                      applyEnzymeRaises: true,
                                                                      dynamicNutrients.ContainsRatio,
                                                                      dynamicNutrients.ContainsSum);

            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            var factorFromDetail = 1d;
            // Both totals cover the whole set (Total), not the basis or concentrate split used
            // further down.
            var absoluteTotal = CalculateAmountAbsoluteTotal(formula, formula, BestmixAnalysisSet.Total);
            var visualAmountPercentageTotal = CalculateVisualAmountPercentageTotal(formula, BestmixAnalysisSet.Total);

            var flattenedComposition = new List<CompositionValue>();
            var applyCompositionDisplayFactorMain = _formulaHelper.ApplyCompositionDisplayFactor(formula, formula);
            var analysisRawValue = dynamicNutrients.CreateAnalysisDictionaryForCalculation();

            // The parent amount is the absolute total per visual percentage unit, scaled by the
            // display factor; for example 1000 / 100 × 1 = 10. It is 0 when either total is 0, so
            // neither division can be by zero.
            await CalculateVisualAmountsMain(unitConverterComposition,
                                             unitConverterNutrient,
                                             formula,
                                             formula,
                                             analysisRawValue,
                                             factorFromDetail,
                                             absoluteAmountInParentFormula: absoluteTotal == 0 || visualAmountPercentageTotal == 0 ? 0 : ((absoluteTotal / visualAmountPercentageTotal) * applyCompositionDisplayFactorMain),
                                             analyses,
                                             flattenedComposition,
                                             evaporationFactor: 1,
                                             isMainFormula,
                                             dynamicNutrients,
                                             formulaCache);

            // Read after the fill step above has run.
            var visualTotalAmount = CalculateVisualAmountAbsoluteTotal(formula, BestmixAnalysisSet.Total);

            formula.VisualTotalWeightOnTop.UnitId = unitConverterComposition.CompositionUnitId;
            formula.VisualTotalWeightOnTop.VisualValue = visualTotalAmount;
            // Only recipes with an absolute composition get VisualTotalWeight; rations get their
            // dry-matter totals instead.
            if (formula is Recipe && formula.HasAbsoluteComposition)
                formula.VisualTotalWeight = visualTotalAmount;

            if (formula is Ration ration)
            {
                var dryMatterAmount = CalculateVisualAmountAbsoluteDMTotal(ration, BestmixAnalysisSet.Total);
                ration.VisualTotalWeightDM = dryMatterAmount;
                ration.VisualTotalWeightDMOnTop.VisualValue = dryMatterAmount;
                ration.VisualTotalWeightDMOnTop.UnitId = unitConverterComposition.CompositionUnitId;
            }

            formula.VisualNetWeightOnTop.UnitId = unitConverterComposition.CompositionUnitId;
            // Net weight is the total divided by the evaporation factor; for example 1000 with a
            // factor of 1.25 gives 800.
            formula.VisualNetWeightOnTop.VisualValue = visualTotalAmount / formula.EvaporationFactor;

            var onBatchWeight = _formulaHelper.IsOnBatchWeight(formula);
            // For a liquid recipe, volume is the net weight divided by density, converted to the
            // volume unit. With a null or zero density the volume stays null, but the unit id is
            // still set.
            if (formula.LiquidRecipe)
            {
                var unitConversionVolume = await UnitConverterFactory.BuildUnitVolumeConverter(_businessServices);
                double? volume = null;
                if (formula.Density is not null and not 0)
                {
                    // On batch weight with a percentual formula, the total weight comes from the
                    // display factor converted to base. Otherwise ApplyFactor100 is applied to the
                    // absolute total.
                    var totalWeight = onBatchWeight && formula.IsPercentual
                        ? unitConverterComposition.ConvertValueFromUnitSystemToBase(_formulaHelper.ApplyCompositionDisplayFactor(formula, formula))
                        : _formulaHelper.ApplyFactor100(formula, formula, absoluteTotal, apply: true);
                    var netWeight = (totalWeight / formula.EvaporationFactor);
                    volume = unitConversionVolume.ConvertValueFromBaseToUnitSystem(netWeight / formula.Density);
                }

                formula.VisualTotalVolumeOnTop.UnitId = unitConversionVolume.VolumeUnitId;
                formula.VisualTotalVolumeOnTop.VisualValue = volume;
            }

            // The amount shown on top only has a unit when the formula is on batch weight;
            // otherwise the unit id is null.
            formula.VisualTotalAmountOnTop.UnitId = onBatchWeight ? unitConverterComposition.CompositionUnitId : null;
            formula.VisualTotalAmountOnTop.VisualValue = visualAmountPercentageTotal;

            // Concentrate formulation shows the basis and concentrate sets separately, each with a
            // weight and an amount.
            if (formula.FormulateAsConcentrate)
            {
                var visualBasisAmount = CalculateVisualAmountAbsoluteTotal(formula, BestmixAnalysisSet.Basis);
                var visualBasisAmountPercentage = CalculateVisualAmountPercentageTotal(formula, BestmixAnalysisSet.Basis);
                var visualConcentrateAmount = CalculateVisualAmountAbsoluteTotal(formula, BestmixAnalysisSet.Concentrate);
                var visualConcentrateAmountPercentage = CalculateVisualAmountPercentageTotal(formula, BestmixAnalysisSet.Concentrate);
                // When the concentrate is linked to a compound, its amount is rescaled from the
                // formula's batch weight to the compound's. For example, 200 of a 1000 batch with
                // a compound batch of 500 gives 100.
                if (onBatchWeight && FormulaHelper.IsConcentrateLinkedToCompound(formula))
                {
                    var compound = formula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    if (compound != null)
                        visualConcentrateAmountPercentage = (visualConcentrateAmountPercentage / formula.BatchWeight.GetValueOrDefault()) * compound.BatchWeight.GetValueOrDefault();
                }

                formula.VisualBasisWeightOnTop.UnitId = unitConverterComposition.CompositionUnitId;
                formula.VisualBasisWeightOnTop.VisualValue = visualBasisAmount;
                formula.VisualBasisAmountOnTop.UnitId = onBatchWeight ? unitConverterComposition.CompositionUnitId : null;
                formula.VisualBasisAmountOnTop.VisualValue = visualBasisAmountPercentage;

                formula.VisualConcentrateWeightOnTop.UnitId = unitConverterComposition.CompositionUnitId;
                formula.VisualConcentrateWeightOnTop.VisualValue = visualConcentrateAmount;
                formula.VisualConcentrateAmountOnTop.UnitId = onBatchWeight ? unitConverterComposition.CompositionUnitId : null;
                formula.VisualConcentrateAmountOnTop.VisualValue = visualConcentrateAmountPercentage;
            }

            //MAIN_DM
            var totalAmountAbsoluteDMMain = formula.Composition.Sum(x => x.VisualAmountAbsoluteDMMain ?? 0) / applyCompositionDisplayFactorMain;

            // The main dry-matter total sums only the top-level lines and divides by the main
            // display factor, yet every flattened line is divided by it. For example, a total of
            // 500 and a line of 125 give 0.25. Lines with no dry-matter amount get 0, not null.
            foreach (var compositionValue in flattenedComposition)
                compositionValue.VisualAmountPercentageDMMain = compositionValue.VisualAmountAbsoluteDMMain.GetValueOrDefault() != 0
                                                                    ? compositionValue.VisualAmountAbsoluteDMMain / totalAmountAbsoluteDMMain
                                                                    : 0;

            // Same share calculation for the reference amount, against the main formula's
            // reference total.
            var totalAmountAbsoluteRefMain = formula.Composition.Sum(x => x.VisualAmountAbsoluteRefMain ?? 0) / applyCompositionDisplayFactorMain;
            foreach (var compositionValue in flattenedComposition)
                compositionValue.VisualAmountPercentageRefMain = compositionValue.VisualAmountAbsoluteRefMain.GetValueOrDefault() != 0
                                                                     ? compositionValue.VisualAmountAbsoluteRefMain / totalAmountAbsoluteRefMain
                                                                     : 0;

            // Each included sub-formula and the main formula also get percentages relative to
            // their own composition. These use the main absolute amounts with that component's
            // display factor.
            foreach (var component in formula.IncludedSubFormulas.Concat(new List<Formula> { formula }))
            {
                var applyCompositionDisplayFactor = _formulaHelper.ApplyCompositionDisplayFactor(formula, component);
                var totalAmountAbsoluteDM = component.Composition.Sum(x => x.VisualAmountAbsoluteDMMain ?? 0) / applyCompositionDisplayFactor;
                foreach (var compositionValue in component.Composition)
                    compositionValue.VisualAmountPercentageDM = compositionValue.VisualAmountAbsoluteDMMain.GetValueOrDefault() != 0
                                                                    ? compositionValue.VisualAmountAbsoluteDMMain / totalAmountAbsoluteDM
                                                                    : 0;

                var totalAmountAbsoluteRef = component.Composition.Sum(x => x.VisualAmountAbsoluteRefMain ?? 0) / applyCompositionDisplayFactor;
                foreach (var compositionValue in component.Composition)
                    compositionValue.VisualAmountPercentageRef = compositionValue.VisualAmountAbsoluteRefMain.GetValueOrDefault() != 0
                                                                     ? compositionValue.VisualAmountAbsoluteRefMain / totalAmountAbsoluteRef
                                                                     : 0;
            }

            // Feeding rates are updated last, once every visual total above is set. A ration
            // updates its included recipes, while a recipe calculates its own values.
            if (formula is Ration ration2)
                RecipeFeedingRateHelper.UpdateFeedingRateOfIncludedRecipes(ration2, unitConverterComposition);

            if (formula is Recipe recipe)
                RecipeFeedingRateHelper.CalculateFeedingRateValues(recipe, unitConverterComposition, isMainFormula);
        }

        /// <summary>
        /// Runs only the fill step, with analyses, helper and converters supplied by the caller. It
        /// passes an empty dynamic nutrient iterator, an empty raw-value dictionary, no cache and
        /// isMainFormula true, and sets no totals or percentages afterwards.
        /// </summary>
        public async Task CalculateVisualAmountsAbsoluteDMMain(Formula mainFormula,
                                                               List<IngredientAnalysisValues> analysis,
                                                               FormulaHelper formulaHelper,
                                                               UnitConverterComposition unitConverterComposition,
                                                               UnitConverterNutrient unitConverterNutrient)
        {
            var factorFromDetail = 1d;
            var absoluteTotal = CalculateAmountAbsoluteTotal(mainFormula, mainFormula, BestmixAnalysisSet.Total);
            var visualAmountPercentageTotal = CalculateVisualAmountPercentageTotal(mainFormula, BestmixAnalysisSet.Total);

            var flattenedComposition = new List<CompositionValue>();
            // The display factor here comes from the formulaHelper parameter, not from the class's
            // own helper.
            var applyCompositionDisplayFactorMain = formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
            var dynamicNutrients = new DynamicNutrientIterator();
            var analysisRawValue = new Dictionary<int, double?>();
            // The parent amount uses the same rule as in CalculateVisualAmountsMain: 0 when either
            // total is 0.
            await CalculateVisualAmountsMain(unitConverterComposition,
                                             unitConverterNutrient,
                                             mainFormula,
                                             mainFormula,
                                             analysisRawValue,
                                             factorFromDetail,
                                             absoluteAmountInParentFormula: absoluteTotal == 0 || visualAmountPercentageTotal == 0 ? 0 : ((absoluteTotal / visualAmountPercentageTotal) * applyCompositionDisplayFactorMain),
                                             analysis,
                                             flattenedComposition,
                                             evaporationFactor: 1,
                                             isMainFormula: true,
                                             dynamicNutrients,
                                             null);
        }
    }
}
