/*
 * Adds a multiblend's consolidated material consumption limits to the solver model. It first
 * prunes limits whose material no formula ingredient or fixed consolidated amount uses, from both
 * the given collection and the recipe's own collection. The remaining limits are matched to
 * ingredients on material and mapped site, and each matched group becomes one consumption
 * constraint through CreateConsumptionConstraints. Fixed consolidated amounts that got no
 * ingredient group but pass the site filter then get a constraint of their own with no
 * ingredients.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Both consolidatedMaterialConstraints and the recipe's ConsolidatedMaterialConstraints must
    /// be NorrorelObservableCollection instances, or the casts below throw. The site delegate maps
    /// an ingredient's site id to the site used as the limit key, and siteFilter selects which
    /// fixed-amount sites are kept.
    /// </summary>
    private void CreateConsolidatedConsumptionConstraints(
        SolverModel model,
        SolverSubModel subModel,
        int? mappedDimensionId,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas,
        Func<int, bool> siteFilter,
        Func<int, int> site,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
        bool subOptimal,
        Optimizer optimizer,
        double maxCost,
        List<SolverVariable> relaxVariables,
        Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {
        var usedIngredients = formulaIngredientDatas.Select(x => ValueTuple.Create(x.IngredientTypedId, x.SiteId))
            .ToHashSet();
        // The (material, 0) entries make every ingredient material count as used at any site. For
        // example, an ingredient of M at site 5 adds (M,5) and (M,0), so a limit on M at site 3
        // survives pruning. Fixed amounts add their own material and site.
        usedIngredients.AddRange(usedIngredients.Select(x => ValueTuple.Create(x.Item1, 0)).Union(
            fixedConsolidatedAmountsMaterials.Select(x => ValueTuple.Create(x.Key.MaterialTypedId, x.Key.SiteId)))
            .ToList());
        // A limit is dropped only if no used entry has its material and a matching site, where a
        // limit site of -1 or a used site of 0 matches any site.
        var notUsedConstraints = consolidatedMaterialConstraints.Where(x => usedIngredients.All(
            u => u.Item1 != x.MaterialTypedId ||
                 x.SiteId != -1 &&
                 u.Item2 != 0 &&
                 x.SiteId != u.Item2)).ToList();
        ((NorrorelObservableCollection<FormulaProjectConsolidatedMaterialConstraint>)consolidatedMaterialConstraints)
            .RemoveRange(notUsedConstraints);
        ((NorrorelObservableCollection<FormulaProjectConsolidatedMaterialConstraint>)_recipeMultiblend
                .ConsolidatedMaterialConstraints)
            .RemoveRange(notUsedConstraints);
        // A snapshot is needed because the loop below may remove entries from
        // consolidatedMaterialConstraints while the lazy join over this list is still being
        // enumerated.
        var consolidatedMaterialConstraints2 = consolidatedMaterialConstraints.ToList();
        if (consolidatedMaterialConstraints2.Any())
        {
            // Ingredients are keyed by the mapped site and joined to limits on material and site.
            // The first entry of each group gives the limit whose minimum and maximum are used.
            var materialGroups = formulaIngredientDatas
                .Select(x => new
                {
                    UsedMaterial = new MultiblendOptimizerGlobalUsedMaterial(x.IngredientTypedId, site(x.SiteId), null),
                    Ingredient = x
                })
                .Join(consolidatedMaterialConstraints2,
                    i => i.UsedMaterial,
                    c => new MultiblendOptimizerGlobalUsedMaterial(c.MaterialTypedId, c.SiteId, null),
                    (i, c) => new { i, c })
                .GroupBy(x => x.i.UsedMaterial);
            // Records the keys handled here, so that the fixed-amount pass below creates no second
            // constraint for them.
            var ignoreMaterialTypedIds = new HashSet<MultiblendOptimizerGlobalUsedMaterial>();
            var constraintsAdded = new HashSet<NorrorelTypedId>();
            var dimensionPrefixConstraints = DimensionPrefix(mappedDimensionId);
            foreach (var materialGroup in materialGroups)
            {
                var consolidatedMaterialConstraint = materialGroup.First().c;
                var min = _hasMinMaxLowerUpperLimit.ActualMinimum(consolidatedMaterialConstraint);
                var max = _hasMinMaxLowerUpperLimit.ActualMaximum(consolidatedMaterialConstraint);
                // The fixed consolidated amount for this material and site, if any, shapes the
                // constraint together with the limit's actual minimum and maximum.
                var fcam = fixedConsolidatedAmountsMaterials.GetValueForKey(materialGroup.Key);
                var ingredients = materialGroup.Select(x => x.i.Ingredient).ToList();
                if (ingredients.Any())
                    CreateConsumptionConstraints(model, subModel, mappedDimensionId, globalConsumptionMaterialDatas,
                        ingredients, x => x.ForecastWithEvaporation, materialGroup.Key.MaterialTypedId, materialGroup.Key.SiteId,
                        null, false,
                        $"{dimensionPrefixConstraints}Con",
                        MultiblendOptimizerGlobalConsumptionMaterialDataType.ConsolidatedMaterialConstraint, fcam,
                        0d, null, null, 0d, null, null, 0d, null, null, null, null, false,
                        min, max, null, null, subOptimal, optimizer, maxCost,
                        relaxVariables, globalConstraintsAsConstraint);
                else
                    consolidatedMaterialConstraints.Remove(consolidatedMaterialConstraint);

                ignoreMaterialTypedIds.Add(materialGroup.Key);
                constraintsAdded.Add(materialGroup.Key.MaterialTypedId);
            }
            //for materials with negative bin scenario's where any bin/site doesn't use it
            site(0);

            // Fixed amounts with no ingredient group still need their limit enforced. They are
            // filtered by siteFilter on the unmapped site and joined to limits on exact material
            // and site. Each gets a constraint over an empty ingredient list, so only the fixed
            // amount and the limit's bounds shape it.
            foreach (var consolidatedMaterialConstraintRecipe in fixedConsolidatedAmountsMaterials.Keys.Except(ignoreMaterialTypedIds)
                .Where(u => siteFilter(u.SiteId))
                .Join(consolidatedMaterialConstraints2,
                    u => u,
                    c => new MultiblendOptimizerGlobalUsedMaterial(c.MaterialTypedId, c.SiteId, null),
                    (u, c) => c))
            {
                var min = _hasMinMaxLowerUpperLimit.ActualMinimum(consolidatedMaterialConstraintRecipe);
                var max = _hasMinMaxLowerUpperLimit.ActualMaximum(consolidatedMaterialConstraintRecipe);
                var fcam = fixedConsolidatedAmountsMaterials.GetValueForKey(new MultiblendOptimizerGlobalUsedMaterial(
                    consolidatedMaterialConstraintRecipe.MaterialTypedId, consolidatedMaterialConstraintRecipe.SiteId,
                    null));
                CreateConsumptionConstraints(model, subModel, mappedDimensionId, globalConsumptionMaterialDatas,
                    new List<MultiblendFormulaIngredientData>(),
                    x => x.ForecastWithEvaporation, consolidatedMaterialConstraintRecipe.MaterialTypedId,
                    consolidatedMaterialConstraintRecipe.SiteId, null, false,
                    dimensionPrefixConstraints + "Con",
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.ConsolidatedMaterialConstraint,
                    fcam, 0d, null, null, 0d, null, null, 0d, null, null, null, null, false,
                    min, max, null, null, subOptimal, optimizer, maxCost,
                    relaxVariables, globalConstraintsAsConstraint);
            }
        }
    }
}
