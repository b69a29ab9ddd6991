/*
 * Computes per-ingredient analysis values for a main formula's material tree and caches them per
 * main formula in the dimension data, so later calls return the stored list. When the Enzymes
 * feature is on, a first analysis pass turns enzyme activity into dosing amounts and pins amount
 * constraints on the main formula. It then copies enzyme models and composition values onto the
 * ingredients, and a second pass applies enzyme raises. With an analysis site set, the result is
 * finally remapped onto each real customer/site. It mutates shared state: the cache entry, the
 * formulas' material constraints and the main formula's MainMaterialConstraints.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend {
    public sealed partial class FormulaDataHelper {

        /// <summary>
        /// Returns the cached list unless the cache is missing, empty, or was not filled by this
        /// method. Otherwise it rebuilds the list, stores it in the cache and returns that same
        /// list instance. The global MultiblendFormulaCache must already be built.
        /// </summary>
        public List<IngredientAnalysisValues> GetIngredientAnalysisFromConstraints(
            RecipeMultiblend recipeMultiblend,
            FormulaData mainFormula,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            Dictionary<int, INutrient> nutrientsById,
            bool amountsFromComposition
        ) {

            Ensure.That(globalFormulaRelatedData.MultiblendFormulaCache != null, "FormulaCache needs to be initialized to GetIngredientAnalysisFromConstraints");

            var ingredientsCache = dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

            // FromMaterialConstraints is only set at the end of this method, so a cache filled by
            // another path is recomputed here rather than reused.
            if(ingredientsCache == null||ingredientsCache.IngredientAnalysisValuesCache == null || !ingredientsCache.FromMaterialConstraints) {
                var materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
                // With an analysis site set, ingredients are gathered for that site, so every
                // analysis lookup below uses the chosen site's data.
                var allIngredientsWithCustomerSite = GetIngredientsWithCustomerSite(recipeMultiblend.AnalysisSiteId, mainFormula, materialTree, formulasByTypedId);

                // Only the nutrients and application settings are supplied; the remaining
                // calculator inputs are left null.
                var analysisCalculatorData = new AnalysisCalculatorData(
                    nutrientsById,
                    null,
                    null,
                    _businessServices.ApplicationSettings,
                    null
                );

                // Stays null unless the enzyme loop computes an analysis; the branches at the end
                // of the method fill it otherwise.
                List<IngredientAnalysisValues> allIngredientsAnalysis = null;

                // Decides whether the final analysis pass applies enzyme raises and skips the
                // preloaded analysis dictionary.
                bool hasEnzymes = false;
                var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
                if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.Enzymes)) {
                    // Never changed within this method, so the rounding to inclusion steps below
                    // always runs.
                    bool correctEnzymeInclusion = true;
                    // The main formula plus every distinct recipe-base sub-formula in the tree.
                    // Distinct keeps a sub-formula used at several nodes from being processed
                    // twice.
                    var formulas = new List<FormulaData>(new[] { mainFormula });

                    formulas.AddRange(
                        materialTree.TreeNodesWithoutRoot
                            .Select(
                                treeNode => materialTree.GetTypedIdForNodeId(treeNode.NodeId)
                            )
                            .Where(
                                materialTypedId => materialTypedId.IsRecipeBase()
                            )
                            .Distinct()
                            .Select(
                                formulaTypedId => formulasByTypedId.GetValueForKey(formulaTypedId)
                            )
                    );

                    foreach (var formula in formulas) {

                        // This is the main formula's inclusion rate, treated as 1 when null or 0
                        // so the division below never divides by zero. For example, a rate of 0
                        // gives 1, and a rate of 0.5 doubles the computed amounts.
                        var inclusionRate = mainFormula.InclusionRate == null || mainFormula.InclusionRate == 0 ? 1 : mainFormula.InclusionRate;
                        // Only saved enzyme models (non-default Id) with an activity nutrient can
                        // be dosed from analysis.
                        var enzyemConstraints = formula.MaterialConstraints.Where(x => x.EnzymeModel != null && x.EnzymeModel.Id != default(int) && x.EnzymeModel.ActivityNutrientId.HasValue).ToList();
                        if (enzyemConstraints.Any()) {
                            // Recomputed for each formula that has enzyme constraints, without
                            // enzyme raises; each pass replaces the previous list.
                            allIngredientsAnalysis = compositionAnalysisCalculator.GetIngredientAnalysis(
                                allIngredientsWithCustomerSite,
                                globalFormulaRelatedData.MultiblendFormulaCache,
                                analysisCalculatorData,
                                entityIngredientOverlaysCollection: mainFormula.IngredientOverlays
                            );

                            //Full double foreach loop to calculate the dosing
                            enzyemConstraints.Join(
                                allIngredientsAnalysis,
                                x => {
                                    // Matches each constraint to the analysis rows of the same
                                    // material at the analysis site, or at the formula's own site
                                    // if none is set, for the formula's customer.
                                    var siteId = recipeMultiblend.AnalysisSiteId ?? formula.SiteId;
                                    return (siteId: siteId, customerId: formula.CustomerId, materialTypedId: x.MaterialTypedId);
                                },
                                x => (siteId: x.SiteId, customerId: x.CustomerId, materialTypedId: x.MaterialTypedId),
                                (MaterialConstraint, IngredientAnalysisValues) => (MaterialConstraint, IngredientAnalysisValues)
                            ).ForEach(
                                x => {
                                    // The enzyme's activity nutrient as found in the ingredient's
                                    // analysis; it may be absent.
                                    var analysisValue = x.IngredientAnalysisValues.Analysis.GetByNutrientId(x.MaterialConstraint.EnzymeModel.ActivityNutrientId.Value);
                                    if(analysisValue != null) {
                                        // Any analysis row carrying the activity nutrient counts,
                                        // even if its value is 0.
                                        hasEnzymes = true;
                                    }

                                    //Amount calculation has to be before the ratio translation to inclusionrate if it's used.
                                    x.MaterialConstraint.EnzymeModel.EnzymeInclusionRates.ForEach(
                                        y => y.Amount = (analysisValue?.ValueOnProduct ?? 0) == 0
                                            ? y.Amount ?? 0
                                            : y.InclusionRate / analysisValue.ValueOnProduct / inclusionRate
                                    );

                                    // Runs after the enzyme amounts have been set and before the
                                    // inclusion-rate handling below.
                                    SetMaterialConstraintOnAmount(mainFormula, formula, x.MaterialConstraint);

                                    // Only inclusion-rate enzymes get a pinned amount constraint
                                    // at main-formula level.
                                    if (x.MaterialConstraint.IsEnzymeOnInclusionRate) {
                                        IHasMaterialConstraint mainMaterialConstraint;
                                        // For the main formula the constraint itself is edited.
                                        // For a sub-formula, a main-level constraint keyed by
                                        // material type, constraint Id, concentrate flag, formula
                                        // domain type and formula Id is used.
                                        if (formula.IsMainFormula) {
                                            mainMaterialConstraint = x.MaterialConstraint;
                                        } else {

                                            var mainMaterialConstraintToCreate = new MainMaterialConstraint(
                                                x.MaterialConstraint.MaterialTypeName!,
                                                x.MaterialConstraint.Id,
                                                x.MaterialConstraint.IsConcentrate,
                                                formula.GetTypedId().DomainTypeName,
                                                formula.Id
                                            );

                                            // Reusing an existing entry with the same DomainKey
                                            // keeps repeated runs from adding duplicate main-level
                                            // constraints.
                                            mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(mainMaterialConstraintToCreate.DomainKey);

                                            if(mainMaterialConstraint == null) {
                                                mainFormula.MainMaterialConstraints.Add(mainMaterialConstraintToCreate);
                                                mainMaterialConstraint = mainMaterialConstraintToCreate;
                                            }
                                        }

                                        mainMaterialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;

                                        if (correctEnzymeInclusion) {
                                            // Minimum and maximum are both pinned to the nearest
                                            // inclusion step of the current maximum; a missing
                                            // maximum is passed as double.MinValue. Root bounds
                                            // are pinned the same way.
                                            mainMaterialConstraint.Minimum = mainMaterialConstraint.Maximum = NearestEnzymeInclusionStep(x.MaterialConstraint, mainMaterialConstraint.Maximum ?? double.MinValue);
                                            mainMaterialConstraint.RootMinimum = mainMaterialConstraint.RootMaximum = NearestEnzymeInclusionStep(x.MaterialConstraint, mainMaterialConstraint.RootMaximum ?? double.MinValue);
                                        } 

                                        // Limits are cleared so only the pinned minimum and
                                        // maximum bound the value.
                                        mainMaterialConstraint.LowerLimit = mainMaterialConstraint.UpperLimit = null;
                                    }
                                }
                            );
                        }

                        if (!hasEnzymes) {
                            // Enzyme models that are not yet saved (default Id) still count as
                            // enzymes, even with no analysis match.
                            hasEnzymes = formula.MaterialConstraints.Any(x => x.EnzymeModel != null && x.EnzymeModel.Id == default(int));
                        }

                    }

                    // Built lazily, at most once per call, and only when amounts come from
                    // composition.
                    List<CompositionValueWithCustomerSite> composition = null;
                    allIngredientsWithCustomerSite.GroupBy(x => x.FormulaTypedId).ForEach(x => {
                        var formula = formulasByTypedId.GetValueForKey(x.Key);
                        // The main formula's own constraints carry their maximum directly. For
                        // sub-formulas the value comes from the main formula's main-level
                        // constraints.
                        var mainMaterialConstraints = formula.IsMainFormula ? null : mainFormula.MainMaterialConstraints;
                        // Ingredient constraints with an enzyme model are paired with this
                        // formula's ingredients by Id. The enzyme model is copied so the analysis
                        // pass with raises can see it.
                        formula.MaterialConstraints.Where(y => y.EnzymeModel != null && y.IsIngredient).Join(x, y => y.Id, y => y.Id, (y, z) => (y, z)).ForEach(y => {
                            y.z.EnzymeModel = y.y.EnzymeModel;

                            var compositionValue = 0d;
                            if (amountsFromComposition) {
                                if (composition == null) {
                                    composition = UnmixComposition(mainFormula, materialTree, formulasByTypedId, true, null, out _);
                                }

                                // The outgoing composition value of the same material, or 0 if the
                                // material is not in the unmixed composition.
                                compositionValue = composition.FirstOrDefault(compositionItem => compositionItem.MaterialTypedId == y.z.MaterialTypedId)?.ValueOutgoing ?? 0;
                            } else if(!y.y.IsPhytase&&y.y.Use&&y.y.AvailableForOptimizer) {
                                if(mainMaterialConstraints == null) {
                                    compositionValue = y.y.Maximum ?? 0;
                                } else {
                                    var mainMaterialConstraint = new MainMaterialConstraint(
                                        y.y.MaterialTypeName!,
                                        y.y.Id,
                                        y.y.IsConcentrate,
                                        formula.GetTypedId().DomainTypeName,
                                        formula.Id
                                    );

                                    var mainMaterialConstraintFromList = mainMaterialConstraints.GetByDomainKey(mainMaterialConstraint.DomainKey);

                                    // If no matching main-level constraint exists, the value stays
                                    // 0.
                                    if(mainMaterialConstraintFromList != null) {
                                        compositionValue = mainMaterialConstraintFromList.Maximum ?? 0;
                                    }
                                }
                            }

                            y.z.Value = compositionValue;
                        });
                    });

                }

                // With enzymes, the analysis is recomputed with raises and without the preloaded
                // per-customer/site dictionary. If the enzyme loop ran but found no enzymes, its
                // analysis without raises is kept as is.
                if (hasEnzymes) {
                    allIngredientsAnalysis = compositionAnalysisCalculator.GetIngredientAnalysis(
                        allIngredientsWithCustomerSite,
                        globalFormulaRelatedData.MultiblendFormulaCache,
                        analysisCalculatorData,
                        entityIngredientOverlaysCollection: mainFormula.IngredientOverlays,
                        applyEnzymeRaises: hasEnzymes
                    );
                } else if(allIngredientsAnalysis == null) {
                    allIngredientsAnalysis = compositionAnalysisCalculator.GetIngredientAnalysis(
                        allIngredientsWithCustomerSite,
                        globalFormulaRelatedData.MultiblendFormulaCache,
                        analysisCalculatorData,
                        globalFormulaRelatedData.IngredientAnalysisValuesByIngredientIdByCustomerAndSite,
                        entityIngredientOverlaysCollection: mainFormula.IngredientOverlays,
                        applyEnzymeRaises: hasEnzymes
                    );
                }

                // A new entry is created only when none exists; a stale existing entry is reused
                // and overwritten below. AddOrUpdate stores this instance even if a key was added
                // meanwhile.
                if(ingredientsCache == null) {
                    ingredientsCache = new FormulaIngredientsCache {
                        EnzymesApplied = true,
                        PhytaseEnzymesApplied = false,
                        SumsCalculated = false,
                        RatiosCalculated = false
                    };

                    dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.AddOrUpdate(mainFormula.Model.TypedId, ingredientsCache, (_, _) => ingredientsCache);
                }

                // With an analysis site set, the analyses from that site are copied onto every
                // customer/site combination of the ingredients. Each copy keeps its own SiteId and
                // shares the analysis, which is cloned before any change. Ingredients with no analysis at the chosen site are dropped.
                if(recipeMultiblend.AnalysisSiteId != null) {
                    // ToDictionary throws on duplicate keys, so each material/customer pair may
                    // occur only once at the analysis site.
                    var ingredientAnalysisValuesByMaterialTypedId = allIngredientsAnalysis
                        .Where(x => x.SiteId == recipeMultiblend.AnalysisSiteId.GetValueOrDefault())
                        .ToDictionary(
                            x => (x.MaterialTypedId, x.CustomerId)
                        );

                    // Ingredients are gathered again without the analysis site to get the
                    // customer/site combinations they actually use.
                    var allIngredientsWithCustomerSiteForSite = GetIngredientsWithCustomerSite(analysisSiteId: null, mainFormula, materialTree, formulasByTypedId);

                    allIngredientsAnalysis = allIngredientsWithCustomerSiteForSite
                        .GroupBy(
                            x => (MaterialTypedId: x.MaterialTypedId, CustomerId: x.CustomerId, SiteId: x.SiteId)
                    ).Select(
                        x => {
                            // All entries in a group share material, customer and site, so the
                            // first one serves as the key.
                            var key = x.First();
                            // Example: material M for customer C at sites 1 and 2 gives two
                            // groups. Both look up (M, C) and receive copies of the same analysis
                            // with SiteId 1 and 2.
                            var ingredientAnalysisValues = ingredientAnalysisValuesByMaterialTypedId.GetValueForKey((key.MaterialTypedId, key.CustomerId));
                            if(ingredientAnalysisValues != null) {
                                return new IngredientAnalysisValues(
                                    ingredientId: ingredientAnalysisValues.IngredientId,
                                    lotId: ingredientAnalysisValues.LotId,
                                    customerId: ingredientAnalysisValues.CustomerId,
                                    siteId: key.SiteId,
                                    analysisBaseName: ingredientAnalysisValues.AnalysisBaseName,
                                    analysis: ingredientAnalysisValues.Analysis,
                                    dryMatterValue: ingredientAnalysisValues.DryMatterValue,
                                    evaporate: ingredientAnalysisValues.Evaporate,
                                    analysisFromDatabase: true
                                );
                            }

                            // The null results are removed by the filter that follows.
                            return null;
                        }
                    ).Where(
                        x => x != null
                    ).ToList();
                }
                
                // Marking the cache as built from material constraints lets the check at the top
                // return this list on later calls.
                ingredientsCache.IngredientAnalysisValuesCache = allIngredientsAnalysis;
                ingredientsCache.FromMaterialConstraints = true;
            }

            // Callers receive the cached list itself, so changes they make to it affect later
            // calls.
            return ingredientsCache.IngredientAnalysisValuesCache;
        }

    }
}
