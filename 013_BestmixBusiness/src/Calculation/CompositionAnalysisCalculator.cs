/*
 * Computes a mixture's nutrient analysis from its composition rows and the analyses of their
 * materials, and before that adjusts ingredient analyses for enzyme raises. The public
 * CalculateAnalysis overloads pass a per customer/site lookup of material analyses and two
 * join-key functions to a private generic core. The core weights each material's nutrient values
 * by its composition amount and writes the sums into the target's CalculatedValue. It then derives
 * moisture and runs the dry-matter, fixed-expression and display steps. GetIngredientAnalysis
 * builds ingredient analyses and applies ApplyEnzymeRaises between two post-processing passes.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Calculation
{
    public class CompositionAnalysisCalculator
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Zero when the setting is absent. The moisture step in the core CalculateAnalysis runs
        /// only when both this id and the moisture id are non-zero.
        /// </summary>
        private int _dryMatterNutrientId;
        private int _moistureNutrientId;

        /// <summary>
        /// Created on the first CalculateFixedExpressionsAndVisualValues call from that call's
        /// nutrient map. Every later call on this instance reuses it, even when a later call passes
        /// different AnalysisCalculatorData.
        /// </summary>
        private NutrientExpressionsCalculator _nutrientExpressionsCalculator;

        public CompositionAnalysisCalculator(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
            _dryMatterNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
            _moistureNutrientId = _businessServices.ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
        }
        /// <summary>
        /// Loads the nutrient data through the factory, then delegates to the synchronous overload,
        /// which does all the work. When the returned task completes, the analysis has been
        /// written.
        /// </summary>
        public async Task CalculateAnalysis(IHasAnalysis hasAnalysis, List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache,
            EntityIngredientOverlaysCollection entityIngredientOverlaysCollection = null, List<IngredientAnalysisValues> ingredientAnalysisValuesCache = null,
            Dictionary<NorrorelTypedId, AnalysisValueCollection> formulaAnalysis = null)
        {
            AnalysisCalculatorData analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
            CalculateAnalysis(hasAnalysis, composition, formulaCache, analysisCalculatorData, entityIngredientOverlaysCollection,
                ingredientAnalysisValuesCache, formulaAnalysis);
        }


        /// <summary>
        /// Entry point for callers that already hold the calculator data. formulaAnalysis supplies
        /// recipe-base analyses, ingredientAnalysisValuesCache replaces recomputation of ingredient
        /// analyses, and foodAnalysisType chooses which composition amount weights each nutrient.
        /// </summary>
        public void CalculateAnalysis(IHasAnalysis hasAnalysis, List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache,
            AnalysisCalculatorData analysisCalculatorData,
            EntityIngredientOverlaysCollection entityIngredientOverlaysCollection = null, List<IngredientAnalysisValues> ingredientAnalysisValuesCache = null,
            Dictionary<NorrorelTypedId, AnalysisValueCollection> formulaAnalysis = null,
            FoodAnalysisType foodAnalysisType = FoodAnalysisType.Default, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            // Recipe-base formula analyses are used as material analyses below, so their
            // ValueOnProduct is first reset to the persisted value. This overwrites ValueOnProduct
            // on every value in the dictionary the caller passed in.
            if (formulaAnalysis.IsNotNullOrEmpty())
            {
                formulaAnalysis.Values.SelectMany(x => x).ForEach(x => x.ValueOnProduct = x.PersistedValue);
            }

            // Chooses how material analyses are obtained for each customer/site group. Without a
            // cache they are recomputed from the group's rows, with sums enabled and overlays
            // applied. With a cache, the cached entries that Match the customer and site are used
            // as they are. In both cases, recipe-base rows get their formula analysis appended
            // when formulaAnalysis has entries.
            Func<int, int, List<CompositionValueWithCustomerSite>, List<IMaterialAnalysisValues>> GetMaterialAnalysis = ingredientAnalysisValuesCache == null
                ? (customerId, siteId, activeComposition) =>
                {
                    var result = GetIngredientAnalysis(activeComposition, formulaCache, analysisCalculatorData, calculateSums: true,
                        entityIngredientOverlaysCollection: entityIngredientOverlaysCollection).OfType<IMaterialAnalysisValues>().ToList();

                    if (activeComposition.Any(x => x.IsRecipeBase) && formulaAnalysis.IsNotNullOrEmpty())
                    {
                        result.AddRange(GetRecipeBaseAnalysisValues(activeComposition, formulaAnalysis));
                    }

                    return result;
                }
                : (customerId, siteId, activeComposition) =>
                {
                    // In this branch activeComposition is used only for the recipe-base check. The
                    // ingredient entries come from the cache alone.
                    var result = ingredientAnalysisValuesCache.Where(x => x.Match(customerId, siteId)).OfType<IMaterialAnalysisValues>().ToList();

                    if (activeComposition.Any(x => x.IsRecipeBase) && formulaAnalysis.IsNotNullOrEmpty())
                    {
                        result.AddRange(GetRecipeBaseAnalysisValues(activeComposition, formulaAnalysis));
                    }

                    return result;
                };

            // A composition row matches an ingredient analysis on ingredient id and lot. Any other
            // material analysis, such as a recipe-base entry, is keyed with a null lot, so it
            // pairs only with rows whose LotId is null. Tuple compares by value, so equal id/lot
            // pairs join even though the keys are typed as object.
            Func<CompositionValueWithCustomerSite, Tuple<int, int?>> keyCompositionValueWithCustomerSite = compositionValueWithCustomerSite => new Tuple<int, int?>(compositionValueWithCustomerSite.Id, compositionValueWithCustomerSite.LotId);
            Func<IMaterialAnalysisValues, Tuple<int, int?>> keyMaterialAnalysis = materialAnalysisValues =>
                materialAnalysisValues is IngredientAnalysisValues ia
                    ? new Tuple<int, int?>(ia.IngredientId, ia.LotId)
                    : new Tuple<int, int?>(materialAnalysisValues.MaterialTypedId.Id, null);

            CalculateAnalysis(hasAnalysis, composition, GetMaterialAnalysis, keyCompositionValueWithCustomerSite, keyMaterialAnalysis, analysisCalculatorData, foodAnalysisType, doubleTypesDelegates);
        }

        /// <summary>
        /// Overload for callers that already have material analyses. Each group receives the
        /// entries whose CustomerId and SiteId equal the group's, and both sides are joined on
        /// MaterialTypedId.
        /// </summary>
        public async Task CalculateAnalysis<T>(IHasAnalysis hasAnalysis, List<CompositionValueWithCustomerSite> composition, List<T> materialAnalysesValues, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
            where T : IMaterialAnalysisValues
        {
            AnalysisCalculatorData analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
            CalculateAnalysis<T>(hasAnalysis, composition, (customerId, siteId, activeComposition) => materialAnalysesValues.Where(x => x.CustomerId == customerId && x.SiteId == siteId).ToList(), x => x.MaterialTypedId, x => x.MaterialTypedId, analysisCalculatorData, FoodAnalysisType.Default, doubleTypesDelegates);
        }

        /// <summary>
        /// Core calculation shared by all overloads. getMaterialAnalysis is called once per
        /// customer/site group, and the two key functions decide which composition rows pair with
        /// which analyses. A row with no matching analysis contributes nothing to any nutrient.
        /// </summary>
        private void CalculateAnalysis<T>(IHasAnalysis hasAnalysis, List<CompositionValueWithCustomerSite> composition, Func<int, int, List<CompositionValueWithCustomerSite>, List<T>> getMaterialAnalysis,
            Func<CompositionValueWithCustomerSite, object> keyCompositionValueWithCustomerSite, Func<T, object> keyMaterialAnalysis, AnalysisCalculatorData analysisCalculatorData, FoodAnalysisType foodAnalysisType = FoodAnalysisType.Default, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
            where T : IMaterialAnalysisValues
        {
            // Rows whose Value is null or zero contribute nothing, but they are still counted in
            // totalOutgoing further down.
            var materialsByCustomerAndSite = composition
                .Where(x => x.Value.GetValueOrDefault() != 0)
                .GroupBy(x => new { x.CustomerId, x.SiteId });

            // Under the default analysis type, nutrients flagged for dry-matter recalculation,
            // plus dry matter and moisture themselves, are weighted by Value. Every other
            // nutrient, and every nutrient under any other analysis type, is weighted by
            // ValueOutgoing.
            var nutrientsSet = new HashSet<int>(analysisCalculatorData.Nutrients.Where(x => x.RecalculateDryMatter || x.Id == _dryMatterNutrientId || x.Id == _moistureNutrientId).Select(x => x.Id));
            var nutrientContributions = new List<NutrientContribution>();

            foreach (var customerWithSite in materialsByCustomerAndSite)
            {
                int customerId = customerWithSite.Key.CustomerId;
                int siteId = customerWithSite.Key.SiteId;
                List<CompositionValueWithCustomerSite> activeComposition = customerWithSite.ToList();
                // Receives only this group's non-zero rows, so recomputed ingredient analyses
                // cover just these materials.
                List<T> materialAnalysesValues = getMaterialAnalysis(customerId, siteId, activeComposition);

                // Calcula as contribuições de cada nutriente deste cliente/local
                var partialResults = activeComposition
                    .Join(materialAnalysesValues, keyCompositionValueWithCustomerSite, keyMaterialAnalysis, (compositionValue, materialAnalysisValue) => new { Value = compositionValue.Value!.Value, ValueOutgoing = compositionValue.ValueOutgoing!.Value, MaterialAnalysis = materialAnalysisValue.Analysis })
                    .SelectMany(x => x.MaterialAnalysis.Where(y => y.ValueOnProduct.HasValue),
                        (compositionValue, materialAnalysisValue) => new NutrientContribution()
                        {
                            NutrientId = materialAnalysisValue.NutrientId,
                            MaterialAnalysisValue = materialAnalysisValue.ValueOnProduct!.Value,
                            CompositionValue = foodAnalysisType == FoodAnalysisType.Default && nutrientsSet.Contains(materialAnalysisValue.NutrientId)
                                ? compositionValue.Value
                                : compositionValue.ValueOutgoing
                        });

                // The join and projection above are lazy, and AddRange is what runs them.
                // ValueOutgoing must be set on every joined row, because it is unwrapped with
                // .Value and a null throws InvalidOperationException here. Only analysis values
                // that have a ValueOnProduct yield a contribution.
                nutrientContributions.AddRange(partialResults);
            }

            // Sums ValueOutgoing over the whole composition, counting null as 0. This total is the
            // weight used for inverse nutrients and the base for moisture.
            var totalOutgoing = composition.Sum(x => x.ValueOutgoing ?? 0);

            // Produces one value per nutrient that received at least one contribution.
            // NutrientsById must hold each of those nutrient ids.
            var calculatedValueByNutrientId = nutrientContributions
                .GroupBy(x => x.NutrientId)
                .Select(x => new
                {
                    NutrientId = x.Key,
                    Value = CalculateNutrientContribution(analysisCalculatorData.NutrientsById[x.Key], x.ToList(), totalOutgoing)
                });

            // Indexes the target's existing values by nutrient id; a duplicate id would make
            // ToDictionary throw. Entries are removed as they are recalculated, so whatever
            // remains afterwards received no contribution this time.
            Dictionary<int, AnalysisValue> hasAnalysesDictionary = hasAnalysis.Analysis.ToDictionary(x => x.NutrientId);
            foreach (var calculatedValue in calculatedValueByNutrientId)
            {
                AnalysisValue analysisValue = hasAnalysesDictionary.GetValueForKey(calculatedValue.NutrientId);
                // A nutrient new to the target is appended. An existing one is taken off the
                // leftover index so it is not cleared below.
                if (analysisValue == null)
                {
                    analysisValue = new AnalysisValue() { NutrientId = calculatedValue.NutrientId };
                    hasAnalysis.Analysis.Add(analysisValue);
                }
                else
                {
                    hasAnalysesDictionary.Remove(calculatedValue.NutrientId);
                }

                analysisValue.CalculatedValue = calculatedValue.Value;
            }
            // Clears stale results: a nutrient that no material supplies now ends with a null
            // CalculatedValue instead of keeping a value from an earlier run.
            hasAnalysesDictionary.Values.ForEach(x => x.CalculatedValue = null);

            // Moisture is total outgoing weight minus calculated dry matter. For example,
            // totalOutgoing 100 with dry matter 88 gives 12. A moisture entry is created if the
            // target lacks one.
            if (_dryMatterNutrientId != 0 && _moistureNutrientId != 0)
            {
                var dryMatter = hasAnalysis.Analysis.GetByNutrientId(_dryMatterNutrientId)?.CalculatedValue;
                AnalysisValue moisture = hasAnalysis.Analysis.GetByNutrientId(_moistureNutrientId);
                if (moisture == null)
                {
                    moisture = new AnalysisValue() { NutrientId = _moistureNutrientId };
                    hasAnalysis.Analysis.Add(moisture);
                }
                // The subtraction binds before ??, so a null dryMatter makes the difference null
                // and the fallback 0 is stored instead.
                moisture.CalculatedValue = totalOutgoing - dryMatter ?? default;
            }

            // Runs last, once every CalculatedValue and moisture have been written to hasAnalysis.
            CalculateFixedExpressionsAndVisualValues(hasAnalysis, analysisCalculatorData, doubleTypesDelegates);
        }
        /// <summary>
        /// Combines one nutrient's contributions. A normal nutrient is a weighted sum: values 10
        /// and 20 with amounts 0.6 and 0.4 give 6 + 8 = 14. An inverse nutrient uses a weighted
        /// harmonic form: amounts 60 and 40 with values 2 and 4 give 30 + 10 = 40, and totalWeight
        /// 100 / 40 = 2.5.
        /// </summary>
        private static double CalculateNutrientContribution(INutrient nutrient, List<NutrientContribution> nutrientContributions, double totalWeight)
        {
            if (nutrient.IsInverse)
            {
                // Materials whose value is 0 are skipped so nothing is divided by zero. If the
                // quotient sum is 0, for instance because every value was 0, the result is 0.
                double totalContributionForInverseNutrients = nutrientContributions
                    .Where(y => y.MaterialAnalysisValue != 0)
                    .Select(y => (y.CompositionValue / y.MaterialAnalysisValue))
                    .Sum();

                return totalContributionForInverseNutrients != 0
                    ? totalWeight / totalContributionForInverseNutrients
                    : 0;
            }

            return nutrientContributions.Sum(y => y.MaterialAnalysisValue * y.CompositionValue);
        }

        /// <summary>
        /// Order matters here. Dry matter is updated on the new calculator before the fixed
        /// expressions are evaluated, and display values are computed last.
        /// </summary>
        public void CalculateFixedExpressionsAndVisualValues(IHasAnalysis hasAnalysis, AnalysisCalculatorData analysisCalculatorData, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
        {
            var calculator = new AnalysisCalculator(hasAnalysis, analysisCalculatorData, hasAnalysis.PerBaseForAnalysisUnit);

            calculator.UpdateDryMatter();

            if (_nutrientExpressionsCalculator == null)
            {
                _nutrientExpressionsCalculator = new NutrientExpressionsCalculator(calculator.NutrientsById);
            }

            _nutrientExpressionsCalculator.CalculateFixedExpressions(calculator, true, doubleTypesDelegates);

            calculator.CalculateAnalysisDisplayValues();
        }

        /// <summary>
        /// Loads its own calculator data and refreshes only dry matter and display values; fixed
        /// expressions are not recalculated on this path.
        /// </summary>
        public async Task CalculateVisualValues(IHasAnalysis hasAnalysis)
        {
            AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, _businessServices);

            analysisCalculator.UpdateDryMatter();

            analysisCalculator.CalculateAnalysisDisplayValues();
        }

        /// <summary>
        /// Loads calculator data only when enzyme raises, ratios or sums, or value calculation are
        /// requested. Otherwise null is passed on and handed to the post-processing calls.
        /// </summary>
        public async Task<List<IngredientAnalysisValues>> GetIngredientAnalysis(List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache,
            ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>> ingredientAnalysisValuesByIngredientIdByCustomerAndSite = null,
            bool calculateRatios = false, bool calculateSums = false, bool calculateAnalysisDisplayValues = false, double? analysisBaseValue = null,
            int? referenceNutrientId = null, double? referenceNutrientBase = null, double? density = null, EntityIngredientOverlaysCollection entityIngredientOverlaysCollection = null,
            bool applyEnzymeRaises = true, bool applyEnzymeRaisesDMRef = false, bool recalculateFromTotal = true, bool calculateValues = true, bool calculateAnalysisOnDryMatterValues = true)
        {
            AnalysisCalculatorData analysisCalculatorData =
                (applyEnzymeRaises || (calculateRatios || calculateSums) || calculateValues)
                    ? await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices)
                    : null;

            return GetIngredientAnalysis(composition, formulaCache, analysisCalculatorData, ingredientAnalysisValuesByIngredientIdByCustomerAndSite, calculateRatios, calculateSums,
                calculateAnalysisDisplayValues, analysisBaseValue, referenceNutrientId, referenceNutrientBase, density, entityIngredientOverlaysCollection,
                applyEnzymeRaises, applyEnzymeRaisesDMRef, recalculateFromTotal, calculateValues, calculateAnalysisOnDryMatterValues);
        }

        /// <summary>
        /// Builds per-ingredient analyses for the composition and returns the list
        /// IngredientAnalysisCalculator produced, after any raises and post-processing. The
        /// optional concurrent dictionary is passed straight to that calculator. The stopwatch only
        /// records timing marks.
        /// </summary>
        public List<IngredientAnalysisValues> GetIngredientAnalysis(List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache,
            AnalysisCalculatorData analysisCalculatorData,
            ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>> ingredientAnalysisValuesByIngredientIdByCustomerAndSite = null,
            bool calculateRatios = false, bool calculateSums = false, bool calculateAnalysisDisplayValues = false, double? analysisBaseValue = null, int? referenceNutrientId = null,
            double? referenceNutrientBase = null, double? density = null, EntityIngredientOverlaysCollection entityIngredientOverlaysCollection = null, bool applyEnzymeRaises = true, bool applyEnzymeRaisesDMRef = false,
            bool recalculateFromTotal = true, bool calculateValues = true, bool calculateAnalysisOnDryMatterValues = true)
        {
            using (var tracking = new StopWatchTimer("CompositionAnalysisCalculator.GetIngredientAnalysis END", NorrorelTrackCategory.WpfProperties))
            {
                tracking.IntermediateResult("CompositionAnalysisCalculator.GetIngredientAnalysis START");

                var ingredientAnalysisCalculator = new IngredientAnalysisCalculator(_businessServices);

                tracking.IntermediateResult("CompositionAnalysisCalculator.CalculateAnalysis START");
                var ingredientAnalysisValuesList = ingredientAnalysisCalculator.CalculateAnalysis(composition, formulaCache, entityIngredientOverlaysCollection, ingredientAnalysisValuesByIngredientIdByCustomerAndSite).ToList();
                tracking.IntermediateResult("CompositionAnalysisCalculator.CalculateAnalysis END");

                tracking.IntermediateResult("CompositionAnalysisCalculator.applyEnzymeRaises START");
                // With raises enabled, a first post-processing pass with fixed flags runs before
                // ApplyEnzymeRaises, so the raises act on post-processed analyses. The raises here
                // always run with applyPhytaseRaiseOnly set to false.
                if (applyEnzymeRaises)
                {
                    ingredientAnalysisCalculator.CalculateAnalysisPostProcess(analysisCalculatorData, ingredientAnalysisValuesList, false, false, true, false, analysisBaseValue, referenceNutrientId,
                        referenceNutrientBase, density, true, calculateAnalysisOnDryMatterValues);

                    ApplyEnzymeRaises(composition, ingredientAnalysisValuesList, referenceNutrientId, referenceNutrientBase, recalculateFromTotal, applyEnzymeRaisesDMRef, false);
                }
                tracking.IntermediateResult("CompositionAnalysisCalculator.applyEnzymeRaises END");

                tracking.IntermediateResult("CompositionAnalysisCalculator.CalculateAnalysisPostProcess START");
                // The final pass applies the caller's flags. Its third flag is !applyEnzymeRaises,
                // so it is true here only when the earlier pass, which passes true for it, did not
                // run.
                ingredientAnalysisCalculator.CalculateAnalysisPostProcess(analysisCalculatorData, ingredientAnalysisValuesList, calculateRatios || calculateSums, calculateRatios,
                    !applyEnzymeRaises, calculateAnalysisDisplayValues, analysisBaseValue, referenceNutrientId, referenceNutrientBase, density, calculateValues, calculateAnalysisOnDryMatterValues);
                tracking.IntermediateResult("CompositionAnalysisCalculator.CalculateAnalysisPostProcess END");

                return ingredientAnalysisValuesList;
            }
        }

        /// <summary>
        /// Turns each recipe-base row into a MaterialAnalysisValues that carries that formula's
        /// analysis for the row's customer and site. The lookup uses
        /// CompositionValue.MaterialTypedId. Rows whose formula has no entry are skipped, so the
        /// result can be shorter than the number of recipe-base rows.
        /// </summary>
        public List<MaterialAnalysisValues> GetRecipeBaseAnalysisValues(List<CompositionValueWithCustomerSite> activeComposition, Dictionary<NorrorelTypedId, AnalysisValueCollection> formulaAnalysis)
        {
            var result = new List<MaterialAnalysisValues>();

            foreach (var compositionRecipeBase in activeComposition.Where(x => x.CompositionValue.IsRecipeBase).ToList())
            {
                var mainFormulaAnalysis = formulaAnalysis.GetValueForKey(compositionRecipeBase.CompositionValue.MaterialTypedId);
                if (mainFormulaAnalysis is not null)
                {
                    var materialAnalysisValues = new MaterialAnalysisValues()
                    {
                        MaterialTypedId = compositionRecipeBase.MaterialTypedId,
                        SiteId = compositionRecipeBase.SiteId,
                        CustomerId = compositionRecipeBase.CustomerId,
                        Analysis = mainFormulaAnalysis
                    };
                    result.Add(materialAnalysisValues);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds enzyme-driven nutrient raises to the analyses in ingredientAnalysisValuesList. An
        /// enzyme's amount is its Value divided by the composition total, or Value itself when
        /// recalculateFromTotal is false; for example, Value 2 of total 1000 gives 0.002. Phytase
        /// models take the tiered walk, and every other model takes the single-tier path.
        /// </summary>
        public void ApplyEnzymeRaises(List<CompositionValueWithCustomerSite> composition, List<IngredientAnalysisValues> ingredientAnalysisValuesList,
            int? referenceNutrientId, double? referenceNutrientBase, bool recalculateFromTotal, bool applyEnzymeRaisesDMRef, bool applyPhytaseRaiseOnly)
        {
            // A row qualifies when it has an enzyme model and a non-zero Value. With
            // applyPhytaseRaiseOnly set, only phytase models remain.
            var filteredComposition = composition.Where(x => (x.EnzymeModel is not null)
                                                             && (x.Value ?? 0) != 0
                                                             && (!applyPhytaseRaiseOnly || x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name))
                                                 .ToList();

            if (filteredComposition.Any())
            {
                // Sums Value over every row, not just the enzyme rows.
                double totalCompositionValue = !recalculateFromTotal ? 1 : composition.Sum(y => y.Value ?? 0);

                // Shared by every enzyme in this call. The first percentual raise on an
                // ingredient/customer/site/nutrient key stores its product, dry-matter and
                // reference values. Later percentual raises on the same key are computed from
                // those stored values, so percentages add up rather than compound.
                var originalValues = new Dictionary<string, Tuple<double, double, double>>();

                if (filteredComposition.Any())
                {
                    // Tiered walk over rates sorted by Amount ascending. Each tier applies to the
                    // slice of amount between the previous tier's Amount and its own, scaled by
                    // slice / amount. With tiers 100, 200 and 300 and amount 250, the slices are
                    // 100, 100 and 50, giving scales 0.4, 0.4 and 0.2. Any remainder above the
                    // last tier is not applied: amount 400 gives 0.25 three times.
                    Action<CompositionValueWithCustomerSite, double> NSPCompoundAction = (x, amount) =>
                    {
                        var enzymeInclusionRates = x.EnzymeModel.EnzymeInclusionRates.Where(y => y.Amount.HasValue).OrderBy(y => y.Amount).ToArray();

                        if (enzymeInclusionRates.Any())
                        {
                            EnzymeInclusionRate lastEnzymeInclusionRate;
                            EnzymeInclusionRate enzymeInclusionRate = new EnzymeInclusionRate() { Amount = 0 };

                            int i = 0;

                            while (true)
                            {
                                lastEnzymeInclusionRate = enzymeInclusionRate;
                                enzymeInclusionRate = enzymeInclusionRates[i];

                                // For the first tier, the lower bound is the synthetic Amount 0
                                // set above.
                                double factor = Math.Min(amount, enzymeInclusionRate.Amount.Value) - lastEnzymeInclusionRate.Amount.Value;

                                if (factor > 0)
                                {
                                    ApplyNSPCompoundRaises(composition, ingredientAnalysisValuesList, referenceNutrientId, referenceNutrientBase, x,
                                                            enzymeInclusionRate, x.EnzymeModel.DiminishingEffectiveness, factor / amount, applyEnzymeRaisesDMRef);
                                }

                                // A non-positive slice means amount lies at or below the previous
                                // tier, or two tiers share an Amount. The walk stops there.
                                if (factor <= 0)
                                {
                                    break;
                                }

                                if (++i >= enzymeInclusionRates.Length)
                                {
                                    break;
                                }
                            }
                        }
                    };
                    // Single-tier path. It picks the highest tier whose Amount is at most amount;
                    // when amount is below every tier, it picks the tier nearest to amount. With
                    // tiers 100 and 200, amount 150 picks 100, and amount 50 also picks 100. A
                    // model with no tier amounts applies nothing.
                    Action<CompositionValueWithCustomerSite, double> NSPIngredientAndCocktailAction =
                        (x, amount) =>
                        {
                            var lastEnzymeInclusionRate = x.EnzymeModel.EnzymeInclusionRates.Where(y => y.Amount.HasValue).OrderByDescending(y => y.Amount).FirstOrDefault(y => y.Amount <= amount)
                                                          ?? x.EnzymeModel.EnzymeInclusionRates.Where(y => y.Amount.HasValue).OrderBy(y => Math.Abs(y.Amount.GetValueOrDefault() - amount))
                                                              .FirstOrDefault();

                            if (lastEnzymeInclusionRate is not null)
                            {
                                // NSP protease compound models raise their own ingredient's
                                // analysis, scaled by 1 / amount. Other models raise the
                                // ingredients listed in the tier.
                                if (x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name)
                                {
                                    ApplyNSPCompoundRaises(composition, ingredientAnalysisValuesList, referenceNutrientId, referenceNutrientBase, x,
                                        lastEnzymeInclusionRate, x.EnzymeModel.DiminishingEffectiveness, 1d / amount, applyEnzymeRaisesDMRef);
                                }
                                else
                                {
                                    ApplyNSPIngredientAndCocktailRaises(composition, ingredientAnalysisValuesList, referenceNutrientId, referenceNutrientBase, x, originalValues,
                                        lastEnzymeInclusionRate, x.EnzymeModel.DiminishingEffectiveness, applyEnzymeRaisesDMRef);
                                }
                            }
                        };

                    // Enzymes are processed in composition order, so each one sees analyses
                    // already raised by earlier ones. originalValues keeps percentual raises on
                    // the baseline, but absolute raises simply accumulate.
                    foreach (var x in filteredComposition.ToList())
                    {
                        double amount = x.Value.GetValueOrDefault() / totalCompositionValue;

                        if (x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name)
                        {
                            NSPCompoundAction(x, amount);
                        }
                        else
                        {
                            NSPIngredientAndCocktailAction(x, amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether any other row with a positive Value has a non-zero-Id enzyme model of
        /// the NSP protease ingredient kind or the compound kind. With an empty diminishing
        /// collection, both flags are false without scanning, since no factor could then be
        /// applied.
        /// </summary>
        private (bool hasOtherNSPProteaseIngredient, bool hasOtherNSPProteaseCompound) DetermineOtherEnzymesUsed(List<CompositionValueWithCustomerSite> composition,
            CompositionValueWithCustomerSite compositionValueWithCustomerSite, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness)
        {
            if (diminishingEffectiveness.Any())
            {
                var otherEnzymes = composition.Where(x => x != compositionValueWithCustomerSite && (x.EnzymeModel is not null) && x.EnzymeModel.Id != 0 && x.Value.GetValueOrDefault() > 0).ToList();

                bool hasOtherNSPProteaseIngredient = otherEnzymes.Any(x => x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name);
                bool hasOtherNSPProteaseCompound = otherEnzymes.Any(x => x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name);

                return (hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound);
            }

            return (false, false);
        }

        /// <summary>
        /// Applies every non-zero tier raise as an absolute raise on the enzyme row's own
        /// ingredient analysis, matched by id, customer and site. Nothing happens if that analysis
        /// is absent. With factor 1 / amount, weighting this analysis by a share equal to amount
        /// gives back the tier's raise.
        /// </summary>
        private void ApplyNSPCompoundRaises(List<CompositionValueWithCustomerSite> composition, List<IngredientAnalysisValues> ingredientAnalysisValuesList,
            int? referenceNutrientId, double? referenceNutrientBase, CompositionValueWithCustomerSite compositionValueWithCustomerSite,
            EnzymeInclusionRate enzymeInclusionRate, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness, double factor, bool applyEnzymeRaisesDMRef)
        {
            var ingredientAnalysisValues = ingredientAnalysisValuesList.FirstOrDefault(y => y.Match(compositionValueWithCustomerSite.Id, compositionValueWithCustomerSite.CustomerId, compositionValueWithCustomerSite.SiteId));

            if (ingredientAnalysisValues is not null)
            {
                enzymeInclusionRate.NutritionalRaises.Where(y => y.Value.GetValueOrDefault() != 0).ForEach(y =>
                {
                    var (hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound) = DetermineOtherEnzymesUsed(composition, compositionValueWithCustomerSite, diminishingEffectiveness);

                    ApplyEnzymeAbsoluteRaise(ingredientAnalysisValues, y.NutrientId, compositionValueWithCustomerSite.Id, compositionValueWithCustomerSite.CustomerId,
                        compositionValueWithCustomerSite.SiteId, ingredientAnalysisValues.AnalysisBaseName, y.Value * factor, diminishingEffectiveness,
                        hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound, referenceNutrientId, referenceNutrientBase, applyEnzymeRaisesDMRef);
                });
            }
        }

        /// <summary>
        /// Flattens the tier's raises into one entry per target ingredient and nutrient. It keeps
        /// targets whose ingredient id appears among the composition rows and pairs each with the
        /// analysis of the same ingredient, customer and site. The percentual raise runs before the
        /// absolute one, so a baseline first stored by this pair reflects the value before its
        /// absolute raise.
        /// </summary>
        private void ApplyNSPIngredientAndCocktailRaises(List<CompositionValueWithCustomerSite> composition, List<IngredientAnalysisValues> ingredientAnalysisValuesList,
            int? referenceNutrientId, double? referenceNutrientBase, CompositionValueWithCustomerSite compositionValueWithCustomerSite,
            Dictionary<string, Tuple<double, double, double>> originalValues, EnzymeInclusionRate enzymeInclusionRate, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness, bool applyEnzymeRaisesDMRef)
        {
            var ingredientNutritionalRaises = enzymeInclusionRate.NutritionalRaises
                .SelectMany(y => y.IngredientNutritionalRaises, (y, z) => new { y.NutrientId, z.IngredientId, z.AbsoluteRaise, z.PercentRaise });

            composition
                .Join(ingredientNutritionalRaises, y => y.Id, y => y.IngredientId, (y, z) => new { Raise = z, y.CustomerId, y.SiteId, IngredientCompositionValue = y })
                .Join(ingredientAnalysisValuesList, y => new { y.Raise.IngredientId, y.CustomerId, y.SiteId }, y => new { y.IngredientId, y.CustomerId, y.SiteId },
                    (y, z) => new { NutritionalRaise = y, IngredientAnalysisValues = z })
                .ForEach(y =>
                {
                    var (hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound) = DetermineOtherEnzymesUsed(composition, compositionValueWithCustomerSite, diminishingEffectiveness);

                    ApplyEnzymePercentualRaise(y.IngredientAnalysisValues, y.NutritionalRaise.Raise.NutrientId, y.NutritionalRaise.Raise.IngredientId, y.NutritionalRaise.CustomerId,
                        y.NutritionalRaise.SiteId, y.IngredientAnalysisValues.AnalysisBaseName, y.NutritionalRaise.Raise.PercentRaise, diminishingEffectiveness,
                        hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound, originalValues, applyEnzymeRaisesDMRef);

                    ApplyEnzymeAbsoluteRaise(y.IngredientAnalysisValues, y.NutritionalRaise.Raise.NutrientId, y.NutritionalRaise.Raise.IngredientId, y.NutritionalRaise.CustomerId,
                        y.NutritionalRaise.SiteId, y.IngredientAnalysisValues.AnalysisBaseName, y.NutritionalRaise.Raise.AbsoluteRaise, diminishingEffectiveness,
                        hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound, referenceNutrientId, referenceNutrientBase, applyEnzymeRaisesDMRef);
                });
        }

        /// <summary>
        /// Adds percentRaise times the stored original product value to the current value. For
        /// example, original 10 with raises 0.05 and then 0.03 gives 10.5 and then 10.8. Does
        /// nothing when the percentage is null or 0, the nutrient is absent, or the original
        /// product value is 0.
        /// </summary>
        private void ApplyEnzymePercentualRaise(IngredientAnalysisValues ingredientAnalysisValues, int nutrientId, int ingredientId, int customerId, int siteId, string analysisBaseName,
            double? percentRaise, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness, bool hasOtherNSPProteaseIngredient,
            bool hasOtherNSPProteaseCompound, Dictionary<string, Tuple<double, double, double>> originalValues, bool applyEnzymeRaisesDMRef)
        {
            if (percentRaise.HasValue && percentRaise != 0)
            {
                var analysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(nutrientId);

                if (analysisValue is not null)
                {
                    // The key joins ingredient, customer, site and nutrient with '|'. The baseline
                    // is captured from the current values the first time a key is seen.
                    if (!originalValues.TryGetValue($"{ingredientId}|{customerId}|{siteId}|{nutrientId}", out var originalValue))
                    {
                        originalValue = new Tuple<double, double, double>(analysisValue.ValueOnProduct ?? 0, analysisValue.ValueOnDryMatter ?? 0, analysisValue.ValueOnReferenceNutrient ?? 0);
                        originalValues.Add($"{ingredientId}|{customerId}|{siteId}|{nutrientId}", originalValue);
                    }

                    if (originalValue.Item1 != 0)
                    {
                        // When this returns true, the value is fetched again from Analysis. The
                        // writes below then go to the entry held there after the call, not the one
                        // read before it.
                        if (ingredientAnalysisValues.CloneAnalysisIfNeeded() == true)
                        {
                            analysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(nutrientId);
                        }

                        // Diminishing factors apply only when another NSP protease enzyme is
                        // present and the nutrient has an entry keyed by its id string. Both
                        // factors can apply, e.g. 0.05 × 0.8 × 0.5 = 0.02.
                        if ((hasOtherNSPProteaseIngredient || hasOtherNSPProteaseCompound) && (diminishingEffectiveness is not null) && diminishingEffectiveness.Any())
                        {
                            EnzymeDiminishingEffectivenessValue enzymeDiminishingEffectiveness = diminishingEffectiveness.GetByDomainKey(nutrientId.ToString());
                            if (enzymeDiminishingEffectiveness is not null)
                            {
                                if (hasOtherNSPProteaseIngredient)
                                {
                                    var affectivenessToBeApplied = enzymeDiminishingEffectiveness.NspProteaseOnIngredient;
                                    if (affectivenessToBeApplied.HasValue)
                                    {
                                        percentRaise = percentRaise * affectivenessToBeApplied.Value;
                                    }
                                }

                                if (hasOtherNSPProteaseCompound)
                                {
                                    var affectivenessToBeApplied = enzymeDiminishingEffectiveness.NspProteaseOnComposition;
                                    if (affectivenessToBeApplied.HasValue)
                                    {
                                        percentRaise = percentRaise * affectivenessToBeApplied.Value;
                                    }
                                }
                            }
                        }

                        // ValueAbsolute, ValueOnProduct and CalculatedValue all end up equal, and
                        // the value is flagged as enzyme-influenced.
                        analysisValue.ValueAbsolute = analysisValue.ValueOnProduct = analysisValue.CalculatedValue = (analysisValue.ValueOnProduct ?? 0) + (originalValue.Item1 * percentRaise);
                        analysisValue.IsInfluencedByEnzyme = true;

                        // Dry-matter and reference values change only when DMRef is requested or
                        // the analysis basis is dry matter. On a dry-matter basis, CalculatedValue
                        // is switched to the raised dry-matter value.
                        if (applyEnzymeRaisesDMRef || analysisBaseName == BestmixAnalysisBase.OnDryMatter.Name)
                        {
                            analysisValue.ValueOnDryMatter = (analysisValue.ValueOnDryMatter ?? 0) + (originalValue.Item2 * percentRaise);

                            if (analysisBaseName == BestmixAnalysisBase.OnDryMatter.Name)
                            {
                                analysisValue.CalculatedValue = analysisValue.ValueOnDryMatter;
                            }

                            var dryMatterPercentual = ((originalValue.Item3) * percentRaise);

                            analysisValue.ValueOnReferenceNutrient = (analysisValue.ValueOnReferenceNutrient ?? 0) + dryMatterPercentual;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a fixed amount to the nutrient and creates the entry if the analysis lacks it. It
        /// is skipped when the raise is null or 0. The same diminishing rules as for the percentual
        /// raise apply.
        /// </summary>
        private void ApplyEnzymeAbsoluteRaise(IngredientAnalysisValues ingredientAnalysisValues, int nutrientId, int ingredientId, int customerId,
            int siteId, string analysisBaseName, double? absoluteRaise, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness, bool hasOtherNSPProteaseIngredient,
            bool hasOtherNSPProteaseCompound, int? referenceNutrientId, double? referenceNutrientBase, bool applyEnzymeRaisesDMRef)
        {
            if (absoluteRaise.HasValue && absoluteRaise != 0)
            {
                // Called before the lookup, so the value read and written belongs to the
                // collection present after any cloning.
                ingredientAnalysisValues.CloneAnalysisIfNeeded();

                var analysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(nutrientId);

                if (analysisValue is null)
                {
                    analysisValue = new AnalysisValue() { NutrientId = nutrientId };
                    ingredientAnalysisValues.Analysis.Add(analysisValue);
                }

                if ((hasOtherNSPProteaseIngredient || hasOtherNSPProteaseCompound) && (diminishingEffectiveness is not null) && diminishingEffectiveness.Any())
                {
                    EnzymeDiminishingEffectivenessValue enzymeDiminishingEffectiveness = diminishingEffectiveness.GetByDomainKey(nutrientId.ToString());
                    if (enzymeDiminishingEffectiveness is not null)
                    {
                        if (hasOtherNSPProteaseIngredient)
                        {
                            var affectivenessToBeApplied = enzymeDiminishingEffectiveness.NspProteaseOnIngredient;
                            if (affectivenessToBeApplied.HasValue)
                            {
                                absoluteRaise = absoluteRaise * affectivenessToBeApplied.Value;
                            }
                        }

                        if (hasOtherNSPProteaseCompound)
                        {
                            var affectivenessToBeApplied = enzymeDiminishingEffectiveness.NspProteaseOnComposition;
                            if (affectivenessToBeApplied.HasValue)
                            {
                                absoluteRaise = absoluteRaise * affectivenessToBeApplied.Value;
                            }
                        }
                    }
                }

                analysisValue.ValueAbsolute = analysisValue.ValueOnProduct = analysisValue.CalculatedValue = (analysisValue.ValueOnProduct ?? 0) + absoluteRaise;
                analysisValue.IsInfluencedByEnzyme = true;

                if (applyEnzymeRaisesDMRef || analysisBaseName == BestmixAnalysisBase.OnDryMatter.Name)
                {
                    // The dry-matter value gains the raise divided by the analysis' own dry-matter
                    // product value, e.g. 0.5 / 0.88 ≈ 0.568. A missing or zero dry matter adds
                    // nothing.
                    var dryMatterAnalysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(_dryMatterNutrientId);
                    var referenceNutrientValue = dryMatterAnalysisValue?.ValueOnProduct ?? 0;

                    analysisValue.ValueOnDryMatter = (analysisValue.ValueOnDryMatter ?? 0) + (referenceNutrientValue != 0 ? absoluteRaise / referenceNutrientValue : 0);

                    if (analysisBaseName == BestmixAnalysisBase.OnDryMatter.Name)
                    {
                        analysisValue.CalculatedValue = analysisValue.ValueOnDryMatter;
                    }
                }

                // The reference value gains raise / reference product value × base, e.g. 0.5 / 2 ×
                // 100 = 25. It is skipped unless DMRef is on and both the reference id and base
                // are given, and a zero reference value adds nothing.
                if (applyEnzymeRaisesDMRef && referenceNutrientId.HasValue && referenceNutrientBase.HasValue)
                {
                    var referenceNutrientAnalysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(referenceNutrientId.Value);
                    var referenceNutrientValue = (referenceNutrientAnalysisValue?.ValueOnProduct ?? 0);
                    var dryMatterPercentual = referenceNutrientValue != 0 ? absoluteRaise / referenceNutrientValue : 0;

                    analysisValue.ValueOnReferenceNutrient = (analysisValue.ValueOnReferenceNutrient ?? 0) + (dryMatterPercentual * referenceNutrientBase);
                }
            }
        }

        /// <summary>
        /// One material's share of one nutrient: its analysis value and the composition amount
        /// (Value or ValueOutgoing) it is weighted by.
        /// </summary>
        private class NutrientContribution
        {
            public int NutrientId { get; set; }
            public double MaterialAnalysisValue { get; set; }
            public double CompositionValue { get; set; }
        }
    }
}
