/*
 * Adds constraints that link all dimensions of a multiblend solver model, but only for a
 * multi-dimensional recipe with more than one dimension's data. The work runs in three phases that
 * share one lazily flattened list of formula ingredient data. The first phase builds per-site
 * include, market, stock, contract stock and consumption constraints, the second builds
 * consolidated material constraints, and the third builds external material sum constraints. Each
 * phase gathers the site ids of its used constraints, handles the specific sites before site -1,
 * and merges the fixed material amounts of all dimensions into one dictionary. The second and
 * third phases are skipped, and the first phase's loop stops early, once result.GlobalResult is
 * set.
 */
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Scripting;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Any of the constraint collections may be null, and each is checked before its site ids
        /// are read. Every builder called here gets -1 as its mapped dimension id.
        /// </summary>
        private async Task CreateConsumptionDimensionConstraints(Optimizer optimizer,
            SolverModel model,
            SolverSubModel subModel, List<ModelDimensionData> modelDimensionDatas,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
            FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
            FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
            FormulaProjectExternalMaterialConstraintCollection externalMaterialConstraints,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            IDictionary<int, ExternalConstraint> externalConstraintsById,
            bool subOptimal, double maxCost,
            List<SolverVariable> relaxVariables,
            Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterialsMultiDimension,
            bool inParallel,
            RecipeMultiblendOptimizationResult result)
        {
            // Nothing is added when the recipe is not multi-dimensional or when there is at most
            // one dimension's data.
            if (_recipeMultiblend.IsMultiDimension && modelDimensionDatas.Count > 1)
            {
                var m_notAvailableMaterialsMultiDimension = notAvailableMaterialsMultiDimension;
                
                // The list is built on the first read of Value and then reused by all three
                // phases, so flattening runs at most once and not at all if no phase finds a site.
                // Dimensions whose ingredient list is null add nothing.
                var formulaIngredientDatas = new Lazy<List<MultiblendFormulaIngredientData>>(() =>
                {
                    var res = modelDimensionDatas
                        .Where(x => x.FormulaIngredientDatas != null)
                        .SelectMany(x => x.FormulaIngredientDatas)
                        .ToList();

                    return res;
                });

                // The set drops duplicates, so a site named by consumption, market and stock
                // constraints alike is visited only once.
                var sites = new HashSet<int>();

                if (materialConsumptionConstraints != null)
                {
                    sites.AddRange(materialConsumptionConstraints
                        .Where(x => x.Use)
                        .Select(x => x.SiteId));
                }

                if (materialMarketConstraints != null)
                {
                    sites.AddRange(materialMarketConstraints
                        .Where(x => x.Use)
                        .Select(x => x.SiteId));
                }

                 if (materialStockConstraints != null)
                 {
                     sites.AddRange(materialStockConstraints
                         .Where(x => x.Use)
                         .Select(x => x.SiteId));
                 }

                // This puts -1 last. For example, {-1, 4, 7} becomes 4 and 7 in set order, then
                // -1, so the specific sites are handled before the pass that spans all sites.
                var sites2 = new List<int> (sites.Where(x => x != -1));

                if (sites.Contains(-1))
                {
                    sites2.Add(-1);
                }

                if (sites2.Any())
                {
                    // Only the inventory and contract inventory flags of the returned tuple are
                    // read below. They decide, per site, whether stock and contract stock
                    // constraints are built.
                    var (external, useInventory, useContractInventory, useStock) = ApplyConstraints(true);

                    List<KeyValuePair<MultiblendOptimizerDimensionGlobalUsedMaterial, double>> allFixedAmountsMaterials = null;

                    foreach (var siteId in sites2)
                    {
                        // The site filter and the site mapper let one call cover either one site
                        // or all sites. For siteId 4, only constraints of site 4 pass and they
                        // keep id 4. For siteId -1, every site passes and each is mapped to -1, so
                        // everything is pooled under one site key.
                        CreateConsumptionIncludeConstraints(model, subModel,
                            -1,
                            materialConsumptionConstraints
                            , materialMarketConstraints,
                            globalConsumptionMaterialDatas,
                            formulaIngredientDatas.Value,
                            (x => siteId == -1 || x == siteId),
                            (x => siteId == -1 ? -1 : x),
                            () => modelDimensionDatas
                                .Aggregate(new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>(),
                                    (acc, curr) => curr.FixedAmountsMaterials.Aggregate(acc,
                                        (acc2, curr2) =>
                                        {
                                            // Fixed amounts whose material key is null are dropped
                                            // from the merge.
                                            var r = curr2.Key;
                                            if (r == null)
                                            {
                                                return acc2;
                                            }

                                            var key = r;
                                            // The largest fixed amount of a material across
                                            // dimensions wins. For example, 10 in one dimension
                                            // and 25 in another leave 25.
                                            acc2.AddOrUpdate(key,
                                                arg => curr2.Value,
                                                (_1, arg1) =>
                                                    Math.Max(curr2.Value,
                                                        acc2[key]));
                                            return acc2;
                                        })),
                            subOptimal,
                            optimizer, maxCost, relaxVariables,
                            globalConstraintsAsConstraint,
                            result);

                        // The include step can set a global result. Once it is set, the remaining
                        // builders for this site and all later sites are skipped, and the two
                        // later phases test the same field.
                        if (result.GlobalResult != null)
                        {
                            break;
                        }
                        
                        // Market constraints come after the include constraints. They also receive
                        // the map of materials that are not available across dimensions.
                        CreateGlobalMarketConstraints(model, subModel,
                            -1,
                            siteId,
                            m_notAvailableMaterialsMultiDimension,
                            materialMarketConstraints,
                            globalConsumptionMaterialDatas,
                            subOptimal, optimizer, maxCost,
                            relaxVariables, globalConstraintsAsConstraint);


                        
                        // Stock constraints are limited to the Stock subtype, and contract stock
                        // constraints below to the Contract subtype, so each stock record feeds
                        // only one of the two builders.
                        if (useInventory)
                        {
                            CreateGlobalStockConstraints(model, subModel,
                                -1,
                                siteId,
                                materialStockConstraints.Where(x => x.DomainSubTypeName ==
                                                                    BestmixStockSubType.Stock.Name),
                                globalConsumptionMaterialDatas,
                                subOptimal, optimizer, maxCost,
                                relaxVariables, globalConstraintsAsConstraint);
                        }
                        if (useContractInventory)
                        {
                            CreateGlobalContractStockConstraints(model, subModel,
                                -1,
                                siteId,
                                materialStockConstraints.Where(x => x.DomainSubTypeName ==
                                                                    BestmixStockSubType.Contract.Name),
                                globalConsumptionMaterialDatas,
                                subOptimal, optimizer, maxCost,
                                relaxVariables, globalConstraintsAsConstraint);
                        }


                        // Consumption constraints come last for each site and receive the same
                        // not-available map as the market constraints.
                        CreateGlobalConsumptionConstraints(model, subModel,
                            -1,
                            siteId,
                            m_notAvailableMaterialsMultiDimension,
                            materialConsumptionConstraints,
                            globalConsumptionMaterialDatas,
                            subOptimal, optimizer, maxCost,
                            relaxVariables, globalConstraintsAsConstraint);
                    }
                }

                // Consolidated material constraints are added only if no global result has been
                // set by the first phase.
                if (result.GlobalResult == null)
                {
                    // The site set is rebuilt from the used consolidated constraints alone, with
                    // the same ordering that puts -1 last.
                    sites = new HashSet<int>();

                    if (consolidatedMaterialConstraints != null)
                    {
                        sites.AddRange(consolidatedMaterialConstraints
                            .Where(x => x.Use)
                            .Select(x => x.SiteId));
                    }

                    sites2 = new List<int>(sites.Where(x => x != -1));

                    if (sites.Contains(-1))
                    {
                        sites2.Add(-1);
                    }

                    if (sites2.Any())
                    {
                        List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>> allFixedAmountsMaterials = null;
                        foreach (var siteId in sites2)
                        {
                            Func<int, bool> siteFilter;
                            Func<int, int> site;
                            // Unlike the first phase, -1 here matches only constraints whose own
                            // site is -1. Any other siteId accepts every site except -1 and keeps
                            // each site's own id. For siteId 4, constraints of sites 4 and 7 both
                            // pass, as 4 and 7.
                            if (siteId == -1)
                            {
                                siteFilter = x => x == -1;
                                site = x => -1;
                            }
                            else
                            {
                                siteFilter = x => x != -1;
                                site = x => x;
                            }

                            // Here the fixed consolidated amounts are merged before the call and
                            // passed as a dictionary, while the other phases pass a delegate that
                            // merges when invoked.
                            CreateConsolidatedConsumptionConstraints(model, subModel,
                                -1,
                                consolidatedMaterialConstraints,
                                globalConsumptionMaterialDatas,
                                formulaIngredientDatas.Value,
                                siteFilter,
                                site,
                                modelDimensionDatas
                                        .Aggregate(new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>(), (acc, curr) =>
                                        {
                                            // Across dimensions, the largest fixed consolidated amount per material and site is kept.
                                            curr.FixedConsolidatedAmountsMaterials.ForEach(x => acc.AddOrUpdate(x.Key, x.Value, (_, y) => Math.Max(x.Value, y)));
                                            return acc;
                                        }),
                                subOptimal, optimizer, maxCost,
                                relaxVariables, globalConstraintsAsConstraint);
                        }
                    }
                }
                
                // External material sum constraints are added only if neither earlier phase has
                // set a global result.
                if (result.GlobalResult == null)
                {
                    sites = new HashSet<int>();

                    if (externalMaterialConstraints != null)
                    {
                        sites.AddRange(externalMaterialConstraints
                            .Where(x => x.Use)
                            .Select(x => x.SiteId));
                    }

                    sites2 = new List<int>(sites.Where(x => x != -1));

                    if (sites.Contains(-1))
                    {
                        sites2.Add(-1);
                    }

                    if (sites2.Any())
                    {
                        List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>>? allFixedAmountsMaterials = null;
                        foreach (var siteId in sites2)
                        {
                            Func<int, bool> siteFilter;
                            Func<int, int> site;
                            if (siteId == -1)
                            {
                                siteFilter = x => x == -1;
                                site = x => -1;
                            }
                            else
                            {
                                siteFilter = x => x != -1;
                                site = x => x;
                            }

                            // Each call is awaited before the next site starts, so the sites are
                            // processed one after another. Both the mapped dimension id and the
                            // next argument are -1.
                            await CreateGlobalExternalMaterialSumConstraints(model, subModel,
                                -1,
                                -1,
                                consolidatedMaterialConstraints,
                                externalMaterialConstraints,
                                globalConsumptionMaterialDatas,
                                formulaIngredientDatas.Value,
                                siteFilter,
                                site,
                                () => modelDimensionDatas
                                    .Aggregate(new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>(), (acc,
                                        curr) =>
                                    {
                                        // Only the first entry of each dimension's fixed
                                        // consolidated amounts takes part in this merge.
                                        var fixedConsolidatedAmountsMaterials = curr
                                            .FixedConsolidatedAmountsMaterials; //first per dimension only...
                                        if (fixedConsolidatedAmountsMaterials.Any())
                                        {
                                            // A key seen for the first time is stored as 0.0, and
                                            // a later dimension whose first entry has the same key
                                            // raises the stored value to the larger one. For
                                            // example, key K with 30 in the first dimension and 40
                                            // in the second gives 0.0 and then 40.
                                            acc.AddOrUpdate(fixedConsolidatedAmountsMaterials.FirstOrDefault().Key,
                                                (_) => 0.0,
                                                (_, y) =>
                                                {
                                                    // This looks the value up again by that same first
                                                    // key, so retVal is the first entry's own value.
                                                    fixedConsolidatedAmountsMaterials.TryGetValue(
                                                        fixedConsolidatedAmountsMaterials.FirstOrDefault().Key, out var retVal);
                                                    return Math.Max(y, retVal);
                                                });
                                        }

                                        return acc;
                                    }),
                                externalConstraintsById,
                                subOptimal, optimizer, maxCost,
                                relaxVariables, globalConstraintsAsConstraint);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Takes an already merged dictionary, wraps it in a delegate and forwards to the fuller
        /// overload. It passes false, null, 0, null, null and null in the positions where the first
        /// phase passes subOptimal, optimizer, maxCost, relaxVariables,
        /// globalConstraintsAsConstraint and result. Both collections' element types must provide a
        /// use flag, limits, a material id, a site and a dimension.
        /// </summary>
        private bool  CreateConsumptionIncludeConstraints<U, T>(
            SolverModel model, SolverSubModel subModel,
            int? mappedDimensionId,
            IEnumerable<U> materialConsumptionConstraints,
            IEnumerable<T> materialMarketConstraints,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            List<MultiblendFormulaIngredientData> formulaIngredientDatas,
            Func<int, bool> siteFilter,
            Func<int, int> site,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial,double> fixedAmountsMaterials)
            where U : 
            IHasUseMinMaxLowerUpperLimit, IHasMaterialTypedId, IHasSite, IHasDimension
            where T : 
                IHasUseMinMaxLowerUpperLimit, IHasMaterialTypedId, IHasSite, IHasDimension
            
        {
            // The delegate returns the same dictionary instance each time it is invoked, so no new
            // merge runs.
            return CreateConsumptionIncludeConstraints(model, subModel,
                mappedDimensionId,
                materialConsumptionConstraints,
                materialMarketConstraints,
                globalConsumptionMaterialDatas,
                formulaIngredientDatas,
                siteFilter,
                site,
                () => fixedAmountsMaterials,
                false, null, 0, null, null, null);
        }
    }
}
