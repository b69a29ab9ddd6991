/*
 * Computes per-ingredient analysis values for a formula and caches them on the formula's
 * IngredientsCache. The values come either from the unmixed composition or from the maxima of
 * enzyme ingredient constraints. Each public path reuses the cache while its flags and enzyme
 * maxima still fit the request, and rebuilds it otherwise. When the formula has an analysis site
 * override, every composition row is pointed at that site for the calculation. The cached entries
 * are then copied back onto each ingredient's actual sites. A flattening helper pairs each
 * composition value with the typed id of the formula that owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly FormulaHelper _formulaHelper;
        private readonly FormulaMaterialConstraintOverridesHelper _materialConstraintOverridesHelper;

        /// <summary>
        /// Copied from application settings once in the constructor, so a later change to those
        /// settings does not reach an existing instance.
        /// </summary>
        private int? _systemNutrientDryMatterId;
        private int? _referenceExternalConstraintId;

        /// <summary>
        /// A caller can pass a FormulaHelper to share it; when formulaHelper is null a new one is
        /// built on the same business services.
        /// </summary>
        public FormulaCalculateCompositionAmountsHelper(IBestmixSharedBusinessServices businessServices, FormulaHelper formulaHelper = null)
        {
            _businessServices = businessServices;
            _formulaHelper = formulaHelper ?? new FormulaHelper(_businessServices);
            _materialConstraintOverridesHelper = new FormulaMaterialConstraintOverridesHelper();
            _systemNutrientDryMatterId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;
            _referenceExternalConstraintId = _businessServices.ApplicationSettings.ReferenceExternalConstraintId;
        }

        /// <summary>
        /// Overwrites SiteId on the given objects in place, so the callers unmix or rebuild the
        /// composition again whenever they need the real sites.
        /// </summary>
        private void ReplaceAnalysisSite(int siteId, List<CompositionValueWithCustomerSite> composition)
        {
            composition.ForEach(x => x.SiteId = siteId);
        }

        /// <summary>
        /// Looks up analyses computed at the override site by (MaterialTypedId, CustomerId). It
        /// then replaces the cache with one copy per distinct (material, customer, site) in the
        /// real composition. For example, if M1/C1 was computed at override site 5 and the
        /// composition holds M1/C1 at sites 2 and 3, two entries result, both carrying the site-5
        /// analysis.
        /// </summary>
        private void ReplaceSiteByActualSites(int? analysisSiteId, List<CompositionValueWithCustomerSite> composition, FormulaIngredientsCache ingredientsCache)
        {
            // ToDictionary throws if two cached entries at the override site share the same
            // material and customer.
            var ingredientAnalysisValuesByMaterialTypedId = ingredientsCache.IngredientAnalysisValuesCache
                .Where(x => x.SiteId == analysisSiteId)
                .ToDictionary(x => (x.MaterialTypedId, x.CustomerId));

            ingredientsCache.IngredientAnalysisValuesCache = composition.GroupBy(x => (x.MaterialTypedId, x.CustomerId, x.SiteId))
                .Select(x =>
                {
                    var value = x.First();
                    var ingredientAnalysisValues = ingredientAnalysisValuesByMaterialTypedId.GetValueForKey((value.MaterialTypedId, value.CustomerId));
                    if (ingredientAnalysisValues != null)
                    {
                        // Keeps the analysis data but takes SiteId from the composition row, so
                        // the entry matches the ingredient's real site.
                        return new IngredientAnalysisValues(ingredientAnalysisValues.IngredientId, default, ingredientAnalysisValues.CustomerId, value.SiteId, ingredientAnalysisValues.AnalysisBaseName, ingredientAnalysisValues.Analysis, ingredientAnalysisValues.DryMatterValue, ingredientAnalysisValues.Evaporate, true);
                    }
                    // Rows whose material and customer have no analysis at the override site are
                    // dropped from the cache.
                    return null;
                })
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Returns the cached analysis when it is usable. The cache is rebuilt when it is absent,
        /// when its enzyme flags disagree, or when ratios or sums are requested but were not
        /// computed. Enzyme raises are applied afterwards if they are requested and not yet
        /// applied.
        /// </summary>
        public async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisFromComposition(Formula mainFormula, FormulaCache formulaCache, bool applyEnzymeRaises = true, bool calculateRatios = false, bool calculateSums = false)
        {
            List<CompositionValueWithCustomerSite> composition = null;
            // The constraints path stores EnzymesApplied true with PhytaseEnzymesApplied false, so
            // a cache left by that path is always discarded here.
            if (mainFormula.IngredientsCache is not null && mainFormula.IngredientsCache.EnzymesApplied != mainFormula.IngredientsCache.PhytaseEnzymesApplied)
            {
                mainFormula.IngredientsCache = null;
            }
            if (mainFormula.IngredientsCache is null || (calculateRatios && !mainFormula.IngredientsCache.RatiosCalculated) || (calculateSums && !mainFormula.IngredientsCache.SumsCalculated))
            {
                // Unmixes the formula against itself to get ingredient-level rows before the
                // analysis is calculated.
                composition = _formulaHelper.UnmixComposition(mainFormula, mainFormula);
                if (mainFormula.AnalysisSiteIdOverride.HasValue)
                {
                    ReplaceAnalysisSite(mainFormula.AnalysisSiteIdOverride.Value, composition);
                }

                mainFormula.IngredientsCache = new FormulaIngredientsCache
                {
                    IngredientAnalysisValuesCache = await GetIngredientAnalysisFromComposition(mainFormula, composition, formulaCache, applyEnzymeRaises, null, calculateRatios, calculateSums),
                    EnzymesApplied = applyEnzymeRaises,
                    PhytaseEnzymesApplied = applyEnzymeRaises,
                    RatiosCalculated = calculateRatios,
                    SumsCalculated = calculateSums,
                };

                if (mainFormula.AnalysisSiteIdOverride.HasValue)
                {
                    // Unmixed again because ReplaceAnalysisSite overwrote the sites of the first
                    // list, and ReplaceSiteByActualSites needs the real ones.
                    composition = _formulaHelper.UnmixComposition(mainFormula, mainFormula);
                    ReplaceSiteByActualSites(mainFormula.AnalysisSiteIdOverride.Value, composition, mainFormula.IngredientsCache);
                }
            }

            // A freshly built cache already carries applyEnzymeRaises in both flags, so this block
            // only acts on a reused cache built without raises.
            if (applyEnzymeRaises)
            {
                if (!mainFormula.IngredientsCache.EnzymesApplied || !mainFormula.IngredientsCache.PhytaseEnzymesApplied)
                {
                    // Composition is still null when the cache was reused, so it is unmixed only
                    // here, when the raises need it.
                    composition ??= _formulaHelper.UnmixComposition(mainFormula, mainFormula);
                    var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
                    compositionAnalysisCalculator.ApplyEnzymeRaises(composition, mainFormula.IngredientsCache.IngredientAnalysisValuesCache, mainFormula.ReferenceNutrientId, mainFormula.ReferenceNutrientBase, true, applyEnzymeRaisesDMRef: false,
                        mainFormula.IngredientsCache.EnzymesApplied && !mainFormula.IngredientsCache.PhytaseEnzymesApplied);
                    // Both flags are set together so that a later call neither reapplies the
                    // raises nor trips the mismatch check above.
                    mainFormula.IngredientsCache.EnzymesApplied = mainFormula.IngredientsCache.PhytaseEnzymesApplied = true;
                }
            }

            return mainFormula.IngredientsCache.IngredientAnalysisValuesCache;
        }

        /// <summary>
        /// Throws when formulaCache is null. For an ingredient typed id, it omits reference
        /// nutrient, base and density and always applies enzyme raises. Otherwise it passes the
        /// formula's reference settings and the caller's raise flag. The public overload passes
        /// null for materialTypedId, so it takes the second call.
        /// </summary>
        private async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisFromComposition(Formula formula, List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache, bool applyEnzymeRaises, NorrorelTypedId materialTypedId, bool calculateRatios, bool calculateSums)
        {
            if (formulaCache is null)
            {
                throw new Exception("formulaCache is null");
            }

            var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
            if (materialTypedId is not null && materialTypedId.IsIngredient())
            {
                return await compositionAnalysisCalculator.GetIngredientAnalysis(composition, formulaCache, null, calculateRatios, calculateSums, false, null, null, null, null, formula.IngredientOverlays, true, false, true, true, true);
            }

            return await compositionAnalysisCalculator.GetIngredientAnalysis(composition, formulaCache, null, calculateRatios, calculateSums, false, null, formula.ReferenceNutrientId, formula.ReferenceNutrientBase, formula.Density, formula.IngredientOverlays, applyEnzymeRaises, false, true, true, true);
        }

        /// <summary>
        /// Builds analyses from constraint maxima rather than from the optimised composition, and
        /// reuses the cache only while those maxima match the current composition amounts.
        /// </summary>
        public async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisFromConstraints(Formula mainFormula, FormulaCache formulaCache)
        {
            if (mainFormula.IngredientsCache is not null)
            {
                var formulas = new List<Formula> { mainFormula };
                formulas.AddRange(mainFormula.IncludedSubRecipes);
                // Only enzyme ingredients that are non-phytase, in use and available to the
                // optimizer are checked, across the main formula and its included sub recipes.
                foreach (var (formula, materialConstraint) in formulas.SelectMany(x => x.MaterialConstraints.Where(y => y.EnzymeModel is not null && y.IsIngredient && !y.IsPhytase && y.Use && y.AvailableForOptimizer), (Formula, MaterialConstraint) => (Formula, MaterialConstraint)))
                {
                    var maximum = 0.0;
                    if (FormulaHelper.IsMainFormula(mainFormula, formula))
                    {
                        maximum = materialConstraint.Maximum ?? 0;
                    }
                    else
                    {
                        // A sub recipe's maximum comes from the main formula's constraint keyed by
                        // the ingredient and the sub formula; if there is none, the maximum stays
                        // 0.
                        var mainMaterialConstraintKey = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id);
                        var mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(mainMaterialConstraintKey.DomainKey);
                        if (mainMaterialConstraint is not null)
                        {
                            maximum = mainMaterialConstraint.Maximum ?? 0;
                        }
                    }

                    // Percentage is converted to a fraction; for example 0.05% gives 0.0005, which
                    // matches a maximum of 0.0005, while a maximum of 0.001 gives a relative
                    // difference of 0.5 and invalidates the cache.
                    var compositionRatio = (formula.Composition.GetByDomainKey(materialConstraint.DomainKey)?.VisualAmountPercentageMain ?? 0) / 100.0;
                    var denominator = Math.Max(compositionRatio, maximum);
                    // When both values are 0 the denominator becomes 1, avoiding a 0/0 NaN so that
                    // equal zeros count as a match.
                    if (denominator == 0) denominator = 1;
                    if (Math.Abs((compositionRatio - maximum) / denominator) > 0.000001)
                    {
                        // One mismatch is enough to rebuild, so the loop stops at the first one.
                        mainFormula.IngredientsCache = null;
                        break;
                    }
                }
            }

            if (mainFormula.IngredientsCache is null)
            {
                var ingredients = _formulaHelper.GetIngredientsWithCustomerSite(mainFormula);
                var compositionValues = new List<CompositionValueWithCustomerSite>();
                // The tuple holds id, customer, site and owning formula typed id; Value is left at
                // its default until the enzyme loop below fills it.
                compositionValues.AddRange(ingredients.Select(x => new CompositionValueWithCustomerSite { Id = x.Item1, MaterialTypeName = BestmixDomainType.Ingredient.Name, CustomerId = x.Item2, SiteId = x.Item3, FormulaTypedId = x.Item4 }));
                if (mainFormula.AnalysisSiteIdOverride.HasValue)
                {
                    ReplaceAnalysisSite(mainFormula.AnalysisSiteIdOverride.Value, compositionValues);
                }

                if (formulaCache is null)
                {
                    throw new Exception("formulaCache is null");
                }

                // Grouped by owning formula, so each sub formula's constraints are matched only
                // against its own ingredients.
                foreach (var grouping in compositionValues.GroupBy(x => x.FormulaTypedId))
                {
                    var formula = mainFormula.GetSelfOrSubFormula(grouping.Key);
                    // A null here marks the main formula, whose own constraint maxima are used;
                    // sub formulas read maxima from the main formula's constraints.
                    var mainMaterialConstraints = FormulaHelper.IsMainFormula(mainFormula, formula) ? null : mainFormula.MainMaterialConstraints;
                    // The join on Id touches only rows that have an enzyme ingredient constraint,
                    // and all other rows keep their default Value.
                    formula.MaterialConstraints.Where(x => x.EnzymeModel is not null && x.IsIngredient).Join(grouping, x => x.Id, y => y.Id, (x, y) => new { MaterialConstraint = x, CompositionValueWithCustomerSite = y })
                        .ForEach(x =>
                        {
                            x.CompositionValueWithCustomerSite.EnzymeModel = x.MaterialConstraint.EnzymeModel;
                            var value = 0.0;
                            // Phytase, unused or optimizer-excluded enzyme rows still get their
                            // EnzymeModel but are given an amount of 0.
                            if (!x.MaterialConstraint.IsPhytase && x.MaterialConstraint.Use && x.MaterialConstraint.AvailableForOptimizer)
                            {
                                if (mainMaterialConstraints is null)
                                {
                                    value = x.MaterialConstraint.Maximum ?? 0;
                                }
                                else
                                {
                                    var mainMaterialConstraintKey = new MainMaterialConstraint(x.MaterialConstraint.MaterialTypeName, x.MaterialConstraint.Id, x.MaterialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id);
                                    var mainMaterialConstraint = mainMaterialConstraints.GetByDomainKey(mainMaterialConstraintKey.DomainKey);
                                    if (mainMaterialConstraint is not null)
                                    {
                                        value = mainMaterialConstraint.Maximum ?? 0;
                                    }
                                }
                            }

                            x.CompositionValueWithCustomerSite.Value = value;
                        });
                }

                var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
                // Enzymes are applied without phytase, and this flag mismatch makes
                // GetIngredientAnalysisFromComposition discard the cache instead of reusing it.
                mainFormula.IngredientsCache = new FormulaIngredientsCache
                {
                    IngredientAnalysisValuesCache = await compositionAnalysisCalculator.GetIngredientAnalysis(compositionValues, formulaCache, null, false, false, false, null, null, null, null, mainFormula.IngredientOverlays, true, false, false, false, false),
                    EnzymesApplied = true,
                    PhytaseEnzymesApplied = false,
                    SumsCalculated = false,
                    RatiosCalculated = false,
                };
                if (mainFormula.AnalysisSiteIdOverride.HasValue)
                {
                    // Rebuilt from the original tuples because ReplaceAnalysisSite overwrote the
                    // SiteId on the earlier row objects.
                    compositionValues = ingredients.Select(x => new CompositionValueWithCustomerSite { Id = x.Item1, MaterialTypeName = BestmixDomainType.Ingredient.Name, CustomerId = x.Item2, SiteId = x.Item3, FormulaTypedId = x.Item4 }).ToList();
                    ReplaceSiteByActualSites(mainFormula.AnalysisSiteIdOverride.Value, compositionValues, mainFormula.IngredientsCache);
                }
            }

            return mainFormula.IngredientsCache.IngredientAnalysisValuesCache;
        }

        /// <summary>
        /// Lists sub formula rows first, then the main formula's rows. Each row is tagged with its
        /// owner's typed id. The cast throws if an included sub formula is not a Formula.
        /// </summary>
        public List<FlattenedCompositionValue> GetFlattenedComposition(Formula mainFormula)
        {
            return mainFormula.IncludedSubFormulas.SelectMany(x => ((Formula)x).Composition, (x, y) => new FlattenedCompositionValue(x.GetTypedId(), y))
                .Concat(mainFormula.Composition.Select(x => new FlattenedCompositionValue(mainFormula.GetTypedId(), x)))
                .ToList();
        }
    }
}
