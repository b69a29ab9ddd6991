/*
 * Computes evaporation factors across a formula's material tree and supplies the ingredient data
 * those calculations use. CalculateEvaporationFactor walks the tree from the leaves upward. It
 * sums each parent's ingredient amounts and dry matter, sets every intermediate formula's factor
 * on its model, and returns the main formula's dry-matter share. The analyses it reads come from
 * GetIngredientAnalysisFromComposition, which keeps a per-main-formula cache in the dimension data
 * and rebuilds it when it is missing or incomplete. The remaining helpers build constraint filter
 * tokens, add missing external constraints, check materials' customers and list ingredients with
 * their customer and site.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend
{
    public sealed partial class FormulaDataHelper
    {
        /// <summary>
        /// Returns 0 for products. Otherwise, for each parent node it keeps the sum of amount × dry
        /// matter and the sum of amounts, and finishes with the entry under key 0 (the main
        /// formula). Example: root children 600 at dry matter 90 and 400 at 80 give 86000 / 1000 =
        /// 86, times the main factor. systemNutrientDryMatterId must have a value whenever analyses
        /// is non-null and the tree has ingredient nodes.
        /// </summary>
        public double CalculateEvaporationFactor(FormulaData mainFormula, MaterialTree tree, List<IngredientAnalysisValues> analyses, int? systemNutrientDryMatterId, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            if (mainFormula.IsProduct)
            {
                return 0;
            }

            var dataByParentNodeId = new Dictionary<int, CalculateEvaporationFactorNodeData>();

            FormulaData parentFormula = null;
            // int.MinValue matches no parent id, so the first node always loads its parent
            // formula; later lookups are skipped while nodes share a parent.
            var formulaNodeId = int.MinValue;

            foreach (var node in tree.TreeNodesWithoutRootReversed)
            {
                var typedId = tree.GetTypedIdForNodeId(node.NodeId);

                if (node.ParentNodeId != formulaNodeId)
                {
                    parentFormula = node.ParentNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, tree, formulasByTypedId);
                    formulaNodeId = node.ParentNodeId;
                }

                // Materials missing from the parent's composition count with an amount of 0, so
                // they add nothing to Total.
                var composition = parentFormula.Composition.Find(typedId) ?? new CompositionValue(typedId);
                var absolute = composition.AmountAbsolute ?? 0;
                var occurence = 0d;

                if (typedId.IsRecipeBase())
                {
                    // This node's children must already have filled this entry, so the traversal
                    // has to visit children before their parent. Resolving the child also sets
                    // that child formula's own evaporation factor.
                    var data = dataByParentNodeId.GetValueForKey(node.NodeId);
                    var childFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.NodeId, tree, formulasByTypedId);

                    occurence = SetFormulaEvaporationFactor(childFormula, data.DryMatterValue, data.Total);
                }
                else if (analyses != null && typedId.IsIngredient())
                {
                    occurence = analyses
                        .FirstOrDefault(x => x.Match(composition.Id, parentFormula))
                        ?.Analysis
                        ?.GetByNutrientId(systemNutrientDryMatterId.Value)
                        ?.PersistedValue ?? 0;
                }

                // Totals are keyed by parent, and the tree root's children go under 0. Storing the
                // entry back keeps the dictionary holding the updated sums.
                var data2 = dataByParentNodeId.GetOrAddValueForKey(node.ParentNodeId, () => new CalculateEvaporationFactorNodeData(0, 0));

                if (analyses is not null)
                {
                    // Without analyses, only Total grows and dry matter stays 0, so
                    // SetFormulaEvaporationFactor falls back to a factor of 1 for "evaporate till"
                    // formulas.
                    data2.DryMatterValue += absolute * occurence;
                }

                data2.Total += absolute;
                dataByParentNodeId[node.ParentNodeId] = data2;
            }

            var valueForKey = dataByParentNodeId.GetValueForKey(0);

            return SetFormulaEvaporationFactor(mainFormula, valueForKey.DryMatterValue, valueForKey.Total);
        }

        /// <summary>
        /// Sets the factor on the formula's model. A plain evaporation uses the formula alone. An
        /// "evaporate till" setting uses the dry-matter ratio, but only when both sums are
        /// non-zero. Any other case gets 1. Returns ratio × factor, e.g. 880 / 1000 × 1 = 0.88, or
        /// 0 when the total is 0.
        /// </summary>
        static double SetFormulaEvaporationFactor(FormulaData formula, double formulaDryMatterValue, double formulaTotal)
        {
            if (formula.HasEvaporation)
            {
                formula.Model.EvaporationFactor = EvaporationFactor(formula);
            }
            else if (formula.HasEvaporationTill && formulaTotal != 0 && formulaDryMatterValue != 0)
            {
                formula.Model.EvaporationFactor = EvaporationFactor(formula, formulaDryMatterValue / formulaTotal);
            }
            else
            {
                formula.Model.EvaporationFactor = 1;
            }

            return formulaTotal != 0 ? (formulaDryMatterValue / formulaTotal) * formula.EvaporationFactor : 0;
        }

        /// <summary>
        /// Gives "NONE" when either formula is a product. A factor counts as set when it differs
        /// from 1 by more than 0.00001.
        /// </summary>
        public string CreateConstraintTypeFilterToken(bool isOnlyShownInMainLevel, FormulaData mainFormula, FormulaData formula)
        {
            return !mainFormula.IsProduct && !formula.IsProduct
                ? FormulaMaterialConstraintHelper.GenerateToken(isOnlyShownInMainLevel, mainFormula.HasAbsoluteComposition, mainFormula.HasValidReferenceNutrientAndValue, formula.HasValidReferenceNutrientAndValue, false, formula.IsConcentrate, Math.Abs(mainFormula.EvaporationFactor - 1) > 0.00001, Math.Abs(formula.EvaporationFactor - 1) > 0.00001, _businessServices.ApplicationSettings.ReferenceExternalConstraintId.HasValue)
                : "NONE";
        }

        /// <summary>
        /// Same checks as CreateConstraintTypeFilterToken, but passes !isOnlyShownInMainLevel as an
        /// extra second argument to a different GenerateToken overload.
        /// </summary>
        public string CreateConstraintTypeFilterTokenWithMainConstraintsRemoved(bool isOnlyShownInMainLevel, FormulaData mainFormula, FormulaData formula)
        {
            return !mainFormula.IsProduct && !formula.IsProduct
                ? FormulaMaterialConstraintHelper.GenerateToken(isOnlyShownInMainLevel, !isOnlyShownInMainLevel, mainFormula.HasAbsoluteComposition, mainFormula.HasValidReferenceNutrientAndValue, formula.HasValidReferenceNutrientAndValue, false, formula.IsConcentrate, Math.Abs(mainFormula.EvaporationFactor - 1) > 0.00001, Math.Abs(formula.EvaporationFactor - 1) > 0.00001, _businessServices.ApplicationSettings.ReferenceExternalConstraintId.HasValue)
                : "NONE";
        }

        /// <summary>
        /// Syncs the formula's external constraints with the dictionary. Existing entries take the
        /// dictionary's extra type name, and ids the formula lacks are appended. Entries whose ids
        /// are not in the dictionary are left unchanged.
        /// </summary>
        public static void FillMissingExternalConstraints(FormulaData formula, IDictionary<int, ExternalConstraint> externalConstraintsById)
        {
            var enumerable = formula.ExternalMaterialConstraints
                .Select(constraint => constraint.Id);

            // Except also drops repeated ids, so each missing constraint is added once.
            var enumerable2 = externalConstraintsById.Keys
                .Except(enumerable);

            formula.ExternalMaterialConstraints
                .ForEach(externalMaterialConstraint =>
                {
                    if (externalConstraintsById.TryGetValue(externalMaterialConstraint.Id, out var externalConstraint))
                    {
                        externalMaterialConstraint.ExtraConstraintTypeName = externalConstraint.ExtraConstraintType.Name;
                    }
                });

            enumerable2
                .ForEach(constraintId =>
                {
                    var externalConstraint = externalConstraintsById[constraintId];
                    var materialConstraint = new ExternalMaterialConstraint
                    {
                        Id = externalConstraint.Id,
                        ConstraintTypeName = externalConstraint.ExtraConstraintType.Name == BestmixExternalMaterialConstraintType.Ratio.Name
                            ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name
                            : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name,
                        ExtraConstraintTypeName = externalConstraint.ExtraConstraintType.Name
                    };

                    formula.ExternalMaterialConstraints.Add(materialConstraint);
                });
        }

        /// <summary>
        /// A formula that appears more than once keeps the result of its first occurrence.
        /// </summary>
        public Dictionary<FormulaData, bool> CheckValidMaterials(List<FormulaData> formulas)
        {
            var dictionary = new Dictionary<FormulaData, bool>();

            foreach (var formula in formulas)
            {
                var isValidComposition = CheckValidMaterials(formula);

                if (!dictionary.ContainsKey(formula))
                {
                    dictionary.Add(formula, isValidComposition);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// A formula is invalid when any constrained material carries a customer other than 0, -1
        /// or the formula's own customer. Example: with formula customer 5, a material for customer
        /// 7 fails, while customer 0 passes. Materials without a customer are always accepted.
        /// </summary>
        static bool CheckValidMaterials(FormulaData formula)
        {
            var possibleCustomers = new HashSet<int> { -1, formula.CustomerId };

            return !formula.MaterialConstraints.Any(materialConstraint =>
            {
                if (materialConstraint.Material is IHasCustomer { CustomerId: not 0 } customer && !possibleCustomers.Contains(customer.CustomerId))
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Walks the tree in forward order and records each ingredient node with its parent
        /// formula's customer, site and typed id. A given analysisSiteId replaces every formula's
        /// site.
        /// </summary>
        List<CompositionValueWithCustomerSite> GetIngredientsWithCustomerSite(int? analysisSiteId, FormulaData mainFormula, MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            var hashSet = new HashSet<(int, int, int, NorrorelTypedId, int)>();
            var formula = mainFormula;
            var formulaNodeId = 0;

            foreach (var node in tree.TreeNodesWithoutRoot)
            {
                if (node.ParentNodeId != formulaNodeId)
                {
                    formula = node.ParentNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, tree, formulasByTypedId);
                    formulaNodeId = node.ParentNodeId;
                }

                var typedId = tree.GetTypedIdForNodeId(node.NodeId);

                if (typedId.IsIngredient())
                {
                    // NodeId is part of the key, so the same ingredient under two nodes gives two
                    // tuples. NodeId is dropped in the projection, so the returned list can hold
                    // entries with equal fields.
                    hashSet.Add((typedId.Id, formula.CustomerId, analysisSiteId ?? formula.SiteId, formula.Model.TypedId, node.NodeId));
                }
            }

            return [.. hashSet.Select(x => new CompositionValueWithCustomerSite
            {
                Id = x.Item1,
                MaterialTypeName = BestmixDomainType.Ingredient.Name,
                CustomerId = x.Item2,
                SiteId = x.Item3,
                FormulaTypedId = x.Item4
            })];
        }

        /// <summary>
        /// Returns the cached analyses for the main formula. It rebuilds them when the cache is
        /// absent, came from material constraints, or lacks requested ratios or sums. It then
        /// applies enzyme raises once if they were requested and are still missing. Callers share
        /// the returned list.
        /// </summary>
        async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisFromComposition(RecipeMultiblend recipeMultiblend, FormulaData mainFormula, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId,
            FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById, bool applyEnzymeRaises = true, bool calculateRatios = false, bool calculateSums = false)
        {
            List<CompositionValueWithCustomerSite> composition = null;

            Ensure.That(globalFormulaRelatedData.MultiblendFormulaCache is not null, "FormulaCache needs to be initialized to GetIngredientAnalysisFromComposition");

            var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
            var ingredientsCache = dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

            if (ingredientsCache is null
                || ingredientsCache.IngredientAnalysisValuesCache is null
                || ingredientsCache.FromMaterialConstraints
                || (calculateRatios && !ingredientsCache.RatiosCalculated)
                || (calculateSums && !ingredientsCache.SumsCalculated))
            {
                var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
                // Sites are overwritten below when the recipe has an analysis site, so analyses
                // are fetched once for that single site.
                composition = UnmixComposition(mainFormula, tree, formulasByTypedId, true, null, out _);

                if (recipeMultiblend.AnalysisSiteId.HasValue)
                {
                    ReplaceAnalysisSiteByMultiblendSite(recipeMultiblend.AnalysisSiteId, composition);
                }

                EnsureEnzymeData(recipeMultiblend.AnalysisSiteId, mainFormula, composition, tree, globalFormulaRelatedData.MultiblendFormulaCache, formulasByTypedId, nutrientsById, compositionAnalysisCalculator);

                ingredientsCache = new FormulaIngredientsCache
                {
                    IngredientAnalysisValuesCache = await GetIngredientAnalysisFromComposition(mainFormula, composition, globalFormulaRelatedData.MultiblendFormulaCache, applyEnzymeRaises, null, calculateRatios, calculateSums),
                    EnzymesApplied = applyEnzymeRaises,
                    PhytaseEnzymesApplied = applyEnzymeRaises,
                    RatiosCalculated = calculateRatios,
                    SumsCalculated = calculateSums,
                    FromMaterialConstraints = false
                };

                if (recipeMultiblend.AnalysisSiteId.HasValue)
                {
                    // Spreads the analyses fetched for the single analysis site back onto the real
                    // sites of the ingredients.
                    ReplaceMultiblendSiteByActualSites(recipeMultiblend.AnalysisSiteId, mainFormula, formulasByTypedId, ingredientsCache, tree);
                }

                // Replaces any existing entry for this main formula.
                dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.AddOrUpdate(mainFormula.Model.TypedId, ingredientsCache, (_, _) => ingredientsCache);
            }

            // A freshly built cache already matches applyEnzymeRaises, so this branch only runs
            // for an older entry built without raises.
            if (applyEnzymeRaises && (!ingredientsCache.EnzymesApplied || !ingredientsCache.PhytaseEnzymesApplied))
            {
                // A composition whose sites were replaced with the analysis site cannot be reused,
                // so it is unmixed again.
                if (composition is null || recipeMultiblend.AnalysisSiteId.HasValue)
                {
                    var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
                    composition = UnmixComposition(mainFormula, tree, formulasByTypedId, true, null, out _);
                }

                compositionAnalysisCalculator.ApplyEnzymeRaises(composition, ingredientsCache.IngredientAnalysisValuesCache, mainFormula.ReferenceNutrientId, mainFormula.ReferenceNutrientBase, true, false, ingredientsCache.EnzymesApplied && !ingredientsCache.PhytaseEnzymesApplied);
                // Both flags are marked, so later calls on the same cache skip the raises.
                ingredientsCache.EnzymesApplied = ingredientsCache.PhytaseEnzymesApplied = true;
            }

            return ingredientsCache.IngredientAnalysisValuesCache;
        }

        /// <summary>
        /// Call only when analysisSiteId has a value; .Value is read for every entry.
        /// </summary>
        static void ReplaceAnalysisSiteByMultiblendSite(int? analysisSiteId, List<CompositionValueWithCustomerSite> composition)
        {
            composition.ForEach(x => x.SiteId = analysisSiteId.Value);
        }

        void ReplaceMultiblendSiteByActualSites(int? analysisSiteId, FormulaData mainFormula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, FormulaIngredientsCache ingredientsCache, MaterialTree tree)
        {
            // ToDictionary needs at most one analysis per (material, customer) at the analysis
            // site and fails on duplicates.
            var ingredientAnalysisValuesByMaterialTypedId = ingredientsCache
                .IngredientAnalysisValuesCache
                .Where(x => x.SiteId == analysisSiteId)
                .ToDictionary(x => (x.MaterialTypedId, x.CustomerId));

            var newComposition = UnmixComposition(mainFormula, tree, formulasByTypedId, true, null, out _);

            // Each distinct (material, customer, real site) gets a copy of the analysis-site
            // values, with its own site set. Example: ingredient 12 for customer 3 used at sites 1
            // and 2 gives two entries sharing one Analysis. Groups with no analysis are dropped.
            ingredientsCache.IngredientAnalysisValuesCache = newComposition
                .GroupBy(x => (x.MaterialTypedId, x.CustomerId, x.SiteId))
                .Select(x =>
                {
                    var compositionValueWithCustomerSite = x.First();
                    var ingredientAnalysisValues = ingredientAnalysisValuesByMaterialTypedId.GetValueForKey((compositionValueWithCustomerSite.MaterialTypedId, compositionValueWithCustomerSite.CustomerId));

                    return ingredientAnalysisValues is not null
                        ? new IngredientAnalysisValues(ingredientAnalysisValues.IngredientId, null, ingredientAnalysisValues.CustomerId, compositionValueWithCustomerSite.SiteId, ingredientAnalysisValues.AnalysisBaseName, ingredientAnalysisValues.Analysis, ingredientAnalysisValues.DryMatterValue, ingredientAnalysisValues.Evaporate, true)
                        : null;
                })
                .Where(x => x is not null)
                .ToList();
        }
    }
}
