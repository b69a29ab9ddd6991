// UpdateGlobalComposition as the first commit has it (from MultiblendOptimizer_OptimiseFixed.cs): built on material-calculation
// members that exist nowhere in the tree (MaterialCalculation(s), MaterialsById, NetPrice, PurchaseCost); that file holds the version
// that builds.
// SetPriorityRuleConstraints of the first commit (from MultiblendOptimizer.PriorityRuleConstraints.cs): built on solver-constraint members that
// exist nowhere in the tree (GetBySolverConstraintName, HasSolverConstraint, OutgoingTransferConst, RemoveSolverConstraintFromVariable);
// MultiblendOptimizer.PriorityRuleConstraints.cs holds the version that builds.
// CreateConsumptionDimensionConstraints of another generation of MultiblendOptimizer, kept here unchanged from
// MultiblendOptimizer.ConsumptionDimensionConstraints.cs: built on consumption-adjustment members that exist nowhere in the tree (AutoConsumptionAdjustment,
// ActiveAutoConsumptionAdjustment, ActiveMaxLowerLimit, ActiveMinUpperLimit, IngredientsWithSubFormulas ...). The version in
// MultiblendOptimizer.ConsumptionDimensionConstraints.cs builds. This file is left out of the build.
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Abstract;
using Bestmix.Business.ExessApiClient.Domain.Objects;
using Bestmix.Business.Extensions;
using Bestmix.Business.Factories;
using Bestmix.Business.Helpers.Equations;
using Bestmix.Business.Services.Equation;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Constants;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Objects.Value;
using Bestmix.Domain.Objects.Value.Interfaces;
using Bestmix.Domain.Objects.Value.Recipe;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Services.Equation.Keyword;
using Bestmix.Domain.Services.Equation.Keyword.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Aggregates.Inventory;
using Bestmix.Domain.Aggregates.Inventory.Events;
using Bestmix.Domain.Interfaces;
using Bestmix.Domain.Interfaces.Repositories;
using Microsoft.CodeAnalysis.CSharp.Scripting;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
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
            // Runs only for a multi-dimension recipe with more than one dimension data entry;
            // otherwise it adds nothing. Three passes follow: per-site consumption, market and
            // stock constraints; then consolidated constraints; then external material sum
            // constraints. Each later pass starts only if `result.GlobalResult` is still null.
            // Once a global result is set, the remaining sites and passes are skipped.
            if (_recipeMultiblend.IsMultiDimension && modelDimensionDatas.Count > 1)
            {
                var m_notAvailableMaterialsMultiDimension = notAvailableMaterialsMultiDimension;
                
                // The ingredient limit data is built at most once, on first use by any pass, and
                // the same list is shared by all three passes. It holds each ingredient's min
                // upper limit, max lower limit and auto consumption adjustment. If no pass finds a
                // site to process, it is never built.
                var formulaIngredientDatas = new Lazy<List<MultiblendFormulaIngredientData>>(() =>
                {
                    var res = this._recipeMultiblend.IngredientsWithSubFormulaIntermediateSetting
                        .Select(x => new MultiblendFormulaIngredientData
                        {
                            MaterialTypedId = x.Key,
                            ActiveMinUpperLimit = x.Value.MinUpperLimit(),
                            ActiveMaxLowerLimit =x.Value.MaxLowerLimit(),
                            ActiveAutoConsumptionAdjustment = x.Value.AutoConsumptionAdjustment(),
                        })
                        .ToList();

                    return res;
                });

                // Collects the distinct site ids of every consumption, market and stock constraint
                // that uses min/max lower/upper limits. Null collections are skipped. The site id
                // -1 is handled as a marker that matches every site, as the filter passed below
                // shows.
                var sites = new HashSet<int>();

                if (materialConsumptionConstraints != null)
                {
                    sites.AddRange(materialConsumptionConstraints
                        .Where(x => x.UseMinMaxLowerUpperLimit)
                        .Select(x => x.SiteId));
                }

                if (materialMarketConstraints != null)
                {
                    sites.AddRange(materialMarketConstraints
                        .Where(x => x.UseMinMaxLowerUpperLimit)
                        .Select(x => x.SiteId));
                }

                 if (materialStockConstraints != null)
                 {
                     sites.AddRange(materialStockConstraints
                         .Where(x => x.UseMinMaxLowerUpperLimit)
                         .Select(x => x.SiteId));
                 }

                // Reorders the sites so the specific sites come first, in set order, and the -1
                // marker comes last. For example, {-1, 3, 5} becomes 3, 5 and then -1, so the
                // all-site constraints are created after every single-site set.
                var sites2 = new List<int> (sites.Where(x => x != -1));

                if (sites.Contains(-1))
                {
                    sites2.Add(-1);
                }

                // With no site that uses min/max limits, this pass adds no constraints.
                if (sites2.Any())
                {
                    // Of the returned flags, `useInventory` and `useContractInventory` decide
                    // below whether stock and contract stock constraints are added for each site.
                    var (external, useInventory, useContractInventory, useStock) = ApplyConstraints(true);

                    List<KeyValuePair<MultiblendOptimizerDimensionGlobalUsedMaterial, double>> allFixedAmountsMaterials = null;

                    foreach (var siteId in sites2)
                    {
                        // The site filter accepts every site when `siteId` is -1 and otherwise
                        // only that site. The site mapper turns every site into -1 for the
                        // all-site pass. The last delegate merges the fixed amounts of all
                        // dimensions into one dictionary keyed by the dimension-mapped material,
                        // and it runs each time the callee invokes it.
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
                                            // Maps the material key onto the current dimension's
                                            // id. Entries that cannot be mapped yield null and are
                                            // left out of the merge.
                                            var r = curr2.Key.WithMappedDimension(curr.Dimension.DimensionId);
                                            if (r == null)
                                            {
                                                return acc2;
                                            }

                                            var key = r.Value;
                                            // When several dimensions fix the same material, the
                                            // largest amount wins. For example, 40 in one
                                            // dimension and 55 in another leave 55.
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

                        // This check sits right after the include constraints. If they produced a
                        // global result, this site's market, stock and consumption constraints are
                        // not created, and no later site is processed either.
                        if (result.GlobalResult != null)
                        {
                            break;
                        }
                        
                        CreateGlobalMarketConstraints(model, subModel,
                            -1,
                            siteId,
                            m_notAvailableMaterialsMultiDimension,
                            materialMarketConstraints,
                            globalConsumptionMaterialDatas,
                            subOptimal, optimizer, maxCost,
                            relaxVariables, globalConstraintsAsConstraint);


                        
                        // Only constraints of the Stock subtype are passed on, and only when
                        // inventory is in use.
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
                        // This is the same as the stock step, but restricted to the Contract
                        // subtype and gated by the contract inventory flag.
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


                        // Consumption constraints come last for each site, after its market and
                        // stock constraints.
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

                // Consolidated pass: it rebuilds the site list from the consolidated constraints
                // alone, with the same -1-last ordering as above.
                if (result.GlobalResult == null)
                {
                    sites = new HashSet<int>();

                    if (consolidatedMaterialConstraints != null)
                    {
                        sites.AddRange(consolidatedMaterialConstraints
                            .Where(x => x.UseMinMaxLowerUpperLimit)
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
                            // Unlike the first pass, -1 here selects only entries whose site is
                            // -1. A specific site selects every entry with a real site, not just
                            // entries for that site, and keeps their site unchanged.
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

                            // The fixed-amount delegate folds all dimensions into one
                            // material/value pair. The seed is a placeholder pair with MaterialId
                            // -1, the current site and the value 0.0. The value of the folded pair
                            // is passed through NullIfMinusOne before it reaches the callee.
                            CreateConsolidatedConsumptionConstraints(model, subModel,
                                -1,
                                consolidatedMaterialConstraints,
                                globalConsumptionMaterialDatas,
                                formulaIngredientDatas.Value,
                                siteFilter,
                                site,
                                () => modelDimensionDatas
                                        .Aggregate(new KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>(
                                            new MultiblendOptimizerGlobalUsedMaterial(new MaterialTypedId
                                            {
                                                MaterialId = -1,
                                                SiteId = siteId,
                                            }), (double)0.0), (acc, curr) =>
                                        {
                                            // Takes the first consolidated fixed entry on the
                                            // accumulator's site that has a positive amount. When
                                            // none matches, FirstOrDefault yields a default pair,
                                            // and the null check below screens that pair out.
                                            var matchedMaterialIdByType =
                                                curr.FixedConsolidatedAmountsMaterials.FirstOrDefault(x =>
                                                    x.Key.MaterialTypedId.SiteId ==
                                                    acc.Key.MaterialTypedId.SiteId &&
                                                    x.Value > 0);

                                            // The candidate replaces the accumulator only if it
                                            // has a material id and either the accumulator value
                                            // is -1 or the candidate amount does not exceed it.
                                            if (matchedMaterialIdByType.Key.MaterialTypedId != null &&
                                                (acc.Value == -1 || matchedMaterialIdByType.Value <= acc.Value))
                                            {
                                                acc = matchedMaterialIdByType;
                                            }

                                            return acc;
                                        }).Value.NullIfMinusOne(),
                                subOptimal, optimizer, maxCost,
                                relaxVariables, globalConstraintsAsConstraint);
                        }
                    }
                }
                
                // External pass: the sites come from the external material constraints only,
                // ordered as in the earlier passes. It is skipped if an earlier pass produced a
                // global result.
                if (result.GlobalResult == null)
                {
                    sites = new HashSet<int>();

                    if (externalMaterialConstraints != null)
                    {
                        sites.AddRange(externalMaterialConstraints
                            .Where(x => x.UseMinMaxLowerUpperLimit)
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

                            // This is the only awaited step here. Both the consolidated and the
                            // external constraint collections are handed over, together with the
                            // external constraints looked up by id.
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
                                        var fixedConsolidatedAmountsMaterials = curr
                                            .FixedConsolidatedAmountsMaterials; //first per dimension only...
                                        if (fixedConsolidatedAmountsMaterials.Any())
                                        {
                                            // A key seen for the first time is stored as 0.0. For
                                            // each later dimension whose first entry has the same
                                            // key, the stored value is raised to the larger of
                                            // itself and that dimension's amount.
                                            acc.AddOrUpdate(fixedConsolidatedAmountsMaterials.FirstOrDefault().Key,
                                                (_) => 0.0,
                                                (_, y) =>
                                                {
                                                    // Reads back the amount of the same first entry,
                                                    // which is the value the stored maximum is compared
                                                    // with.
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
    /// Acts only when the priority rule is on and at least one of the stock, contract stock or
    /// contract constraint collections is present. It groups this dimension's consumption data by
    /// material and site, then bounds or relaxes the solver variables of each entry according to
    /// its data type. Last, it removes the chosen variables from the outgoing transfer constraint
    /// named after the group, when that constraint exists.
    /// </summary>
    private void SetPriorityRuleConstraints(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, FormulaProjectMaterialStockConstraintCollection? materialStockConstraints,
        FormulaProjectMaterialStockConstraintCollection? materialContractStockConstraints, FormulaProjectContractMaterialConstraintCollection? contractMaterialConstraints,
        FormulaProjectMaterialMarketTransferConstraintCollection? materialMarketTransferConstraints, FormulaProjectMaterialStockTransferConstraintCollection? materialStockTransferConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials, bool subOptimal, Optimizer optimizer, double maxCost,
        List<SolverVariable?> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, double totalForecast)
    {
        if (_usePriorityRule)
        {
            if (materialStockConstraints != null || materialContractStockConstraints != null || contractMaterialConstraints != null)
            {
                // Per material and site, collects the actual minimum of each market transfer
                // constraint of this dimension, with a missing minimum counted as 0. Priority-rule
                // stock transfers use these values to pick their variable combination.
                var materialMarketTransferConstraintsMinimaByMaterialAndSite = materialMarketTransferConstraints
                    .Where(x => x.DimensionId == mappedDimensionId)
                    .GroupBy(x => (x.MaterialTypedId, x.SiteId))
                    .ToDictionary(x => x.Key, x => x.Select(y => _hasMinMaxLowerUpperLimit.ActualMinimum(y) ?? 0));

                // Collects minima per material and site the same way, from the stock transfer
                // constraints. In the site -1 branch, their sum becomes each variable's lower
                // limit.
                var materialContractStockTransferConstraintsMinimaByMaterialAndSite = materialStockTransferConstraints
                    .Where(x => x.DimensionId == mappedDimensionId)
                    .GroupBy(x => (x.MaterialTypedId, x.SiteId))
                    .ToDictionary(x => x.Key, x => x.Select(y => _hasMinMaxLowerUpperLimit.ActualMinimum(y) ?? 0));

                // Keeps unmapped entries on a real site, plus the entries that belong to this
                // dimension or are mapped to it.
                var multiblendOptimizerGlobalConsumptionMaterialDatas = globalConsumptionMaterialDatas.Where(z =>
                    (z.MappedToDimensionId is null && z.SiteId != -1) || z.DimensionId == mappedDimensionId || z.MappedToDimensionId == mappedDimensionId);

                // Formula, recipe and contract material entries are grouped under their own
                // material id. All other entry types, such as transfers, are grouped under their
                // ingredient id, so a transfer joins the group of the material it moves. Groups in
                // which no entry has a solver variable are skipped.
                multiblendOptimizerGlobalConsumptionMaterialDatas
                    .Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType is MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterial or MultiblendOptimizerGlobalConsumptionMaterialDataType.RecipeMaterial or MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractMaterial)
                    .Select(x => (MaterialTypedId: x.MaterialTypedId, SiteId: x.SiteId, MaterialData: x))
                    .Concat(multiblendOptimizerGlobalConsumptionMaterialDatas
                        .Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType is not (MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterial or MultiblendOptimizerGlobalConsumptionMaterialDataType.RecipeMaterial or MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractMaterial))
                        .Select(x => (MaterialTypedId: x.IngredientTypedId, SiteId: x.SiteId, MaterialData: x)))
                    .GroupBy(x => (x.MaterialTypedId, x.SiteId), x => x.MaterialData)
                    .Where(x => x.Any(y => y.SolverVariable is not null))
                    .ForEach(group =>
                    {
                        // Iterates over a list copy of the group, while the branches below still
                        // query the group itself.
                        foreach (var item in group.ToList())
                        {
                            IEnumerable<SolverVariable?> subList;
                            switch (item.MultiblendOptimizerGlobalConsumptionMaterialDataType)
                            {
                                // In C#, the `when` guard applies only to the last label.
                                // Transfers of market offers and contract materials always enter
                                // this branch. Site stock transfers enter it only when neither the
                                // item nor any entry in its group is a priority-rule variable.
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfFormulaMarketOfferMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfRecipeMarketOfferMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfContractMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial when !item.IsPriorityRuleSolverVariable && group.None(y => y.IsPriorityRuleSolverVariable):
                                {
                                    // Drops outgoing contract transfers that belong to a different
                                    // contract number than the current item. Every other entry
                                    // type stays in the group.
                                    var newGroup = group.Where(x => XContractConstraint(x, item)).ToList();

                                    // For a mapped entry on a real site, the cap is the smaller of
                                    // the fixed amount and the solver's current upper bound. For
                                    // example, a fixed amount of 80 with a bound of 120 gives 80.
                                    // A material without a fixed amount defaults to 0, which caps
                                    // the variable at 0.
                                    if (item.MappedToDimensionId is not null && item.SiteId != -1)
                                    {
                                        var fixedAmount = fixedAmountsMaterials.GetValueOrDefault(item);
                                        var maxBound = GetMaxVariableValue(model.Solver, item.SolverVariable);
                                        var maxRuleAmount = new[] { fixedAmount, maxBound }.Min();

                                        // Coefficients are rounded to four decimals, so variables
                                        // whose coefficient rounds to zero are excluded from the
                                        // combination search.
                                        var filteredGroup = newGroup.Select(x => (Coefficient: model.Solver.GetCoefficientFromVariable(x.SolverVariable), SolverVariable: x.SolverVariable))
                                                                    .Where(x => Math.Round(x.Coefficient, 4) != 0);

                                        // The target sum is the cap lowered by the tolerance. For
                                        // example, a cap of 80 with a tolerance of 0.01 gives
                                        // 79.2. The variables of the highest combination that
                                        // reaches it become the list detached from the transfer
                                        // constraint.
                                        var minimalSum = maxRuleAmount - (maxRuleAmount * CommonConstant.Tolerance);
                                        var constraints = HighestOfCombinations(filteredGroup, minimalSum);
                                        subList = constraints.highestCombination;

                                        // In the relaxed mode, the hard bound is widened to 1000
                                        // times the fixed amount, and a relax constraint carries
                                        // the 0 to cap range instead. Otherwise the cap is set
                                        // directly as the variable's upper bound.
                                        if (subOptimal)
                                        {
                                            var maxBoundRelax = fixedAmount * 1000;
                                            model.Solver.SetVariableBound(item.SolverVariable, 0, maxBoundRelax);
                                            CreateRelaxConstraint(item.SolverVariable, 0, maxRuleAmount, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                        }
                                        else
                                        {
                                            model.Solver.SetVariableBound(item.SolverVariable, 0, maxRuleAmount);
                                        }
                                    }
                                    else if (item.SiteId != -1)
                                    {
                                        // For a real site without a dimension mapping, each entry
                                        // of the filtered group looks up its own stock or stock
                                        // transfer constraint. It then runs a combination search
                                        // over the whole filtered group and fixes every returned
                                        // variable to zero, or relaxes it in the relaxed mode.
                                        newGroup.AsParallel().ForEach(x =>
                                        {
                                            // An entry without a dimension id is matched against
                                            // stock transfer constraints, and one with a dimension
                                            // id against stock constraints.
                                            var findStockConstraint = x.DimensionId is null ? XStockTransferConstraint(x, materialStockTransferConstraints) : XStockConstraint(x, materialStockConstraints);

                                            // The combination search gets 1 and the stock
                                            // constraint's minimum when a stock constraint was
                                            // found. Otherwise it gets 2 and the minimum of the
                                            // entry's market constraint, with a missing minimum
                                            // counted as 0.
                                            HighestOfCombinations(findStockConstraint is not null ? 1 : 2, findStockConstraint is not null ? _hasMinMaxLowerUpperLimit.ActualMinimum(findStockConstraint) ?? 0 : _hasMinMaxLowerUpperLimit.ActualMinimum(XMarketConstraint(x)) ?? 0, model.Solver, newGroup, out var highestCombinations);
                                            foreach (var (Coefficient, SolverVariable) in highestCombinations)
                                            {
                                                if (subOptimal)
                                                {
                                                    // A relax constraint is added only if the variable
                                                    // does not already have one under the name
                                                    // relax_constraint_{variable}_0. This keeps repeated
                                                    // hits on the same variable from stacking
                                                    // constraints.
                                                    if (!model.Solver.HasSolverConstraint(subModel.Constraints.GetBySolverConstraintName($"relax_constraint_{SolverVariable.Name}_0")))
                                                    {
                                                        var fixedAmount = fixedAmountsMaterials.GetValueOrDefault(item);
                                                        // A missing or zero fixed amount still leaves room
                                                        // up to 1000. Otherwise the room is 1000 times the
                                                        // fixed amount.
                                                        var maxBoundRelax = fixedAmount == 0 ? 1000 : fixedAmount * 1000;
                                                        model.Solver.SetVariableBound(SolverVariable!, 0, maxBoundRelax);
                                                        CreateRelaxConstraint(SolverVariable!, 0, 0, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                                    }
                                                }
                                                else
                                                {
                                                    model.Solver.SetVariableBound(SolverVariable!, 0, 0);
                                                }
                                            }
                                        });

                                        subList = newGroup.Select(x => x.SolverVariable);
                                    }
                                    else
                                    {
                                        // Entries without a real site keep all their variables for
                                        // detaching. Each gets a lower limit equal to the summed
                                        // stock transfer minima for its material and site, which
                                        // is 0 when there are none. Its upper limit comes from its
                                        // contract stock constraint, with the entry's own amount
                                        // passed as the fallback.
                                        subList = newGroup.Select(x => x.SolverVariable);

                                        newGroup.AsParallel().ForEach(x =>
                                        {
                                            var minimum = materialContractStockTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((x.MaterialTypedId, x.SiteId), []).DefaultIfEmpty().Sum();
                                            var maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(XContractStockConstraint(x), x.Amount);

                                            // Without a maximum, the variable keeps the minimum as
                                            // its lower bound and has no upper bound.
                                            if (maximum == null)
                                            {
                                                model.Solver.SetVariableBound(x.SolverVariable!, minimum, null);
                                            }
                                            else
                                            {
                                                // In the relaxed mode, the bounds are cleared, and
                                                // outgoing stock transfer types get ten times their
                                                // maximum, or ten times CheckMaxBoundDouble when the
                                                // maximum is 0. Outside the relaxed mode, a bounded
                                                // entry is fixed to zero.
                                                if (subOptimal)
                                                {
                                                    model.Solver.SetVariableBound(x.SolverVariable!, null, null);
                                                    if (maximum is 0 or var _ && InvoiceConstants.OutgoingStockTransferMaterialDataTypes.Contains(x.MultiblendOptimizerGlobalConsumptionMaterialDataType))
                                                    {
                                                        maximum = maximum == 0 ? CheckMaxBoundDouble * 10 : maximum.Value * 10;
                                                    }
                                                }
                                                else
                                                {
                                                    model.Solver.SetVariableBound(x.SolverVariable!, 0, 0);
                                                }
                                            }

                                            // In the relaxed mode, the limits go into a relax
                                            // constraint. Otherwise the restrictions are set to
                                            // the range 0 to maximum.
                                            if (subOptimal && (minimum != null || maximum != null))
                                            {
                                                CreateRelaxConstraint(x.SolverVariable!, minimum, maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                            }
                                            else
                                            {
                                                model.Solver.SetVariableRestrictions(x.SolverVariable!, 0, maximum);
                                            }
                                        });
                                    }

                                    break;
                                }

                                // Site stock transfers that are priority-rule variables, in a
                                // group that has such variables, take their lower bound from the
                                // stock constraint of the group's first priority-rule site stock
                                // transfer. A missing minimum is counted as 0.
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial when item.IsPriorityRuleSolverVariable && group.Any(y => y.IsPriorityRuleSolverVariable):
                                {
                                    var newGroup = group.Where(x => XContractConstraint(x, item)).ToList();
                                    subList = newGroup.Select(x => x.SolverVariable);

                                    var findStockConstraint = newGroup.Where(x => x.IsPriorityRuleSolverVariable).Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial).Select(XStockConstraint).FirstOrDefault();
                                    var stockMinRestriction = _hasMinMaxLowerUpperLimit.ActualMinimum(findStockConstraint) ?? 0;

                                    HighestOfCombinations(1, stockMinRestriction, model.Solver, newGroup, out var highestCombinations);

                                    double? maximumFilteredMinimum = null;
                                    // When market transfer minima exist for this material and
                                    // site, the combination is recomputed against their sum, and
                                    // the first stock-based result is replaced.
                                    if (materialMarketTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((item.MaterialTypedId, item.SiteId), []).Any())
                                    {
                                        HighestOfCombinations(1, materialMarketTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((item.MaterialTypedId, item.SiteId)).DefaultIfEmpty().Sum(), model.Solver, newGroup, out highestCombinations);
                                        maximumFilteredMinimum = highestCombinations.Max(x => x.Coefficient);
                                    }
                                    // Every variable in the chosen combination gets the stock
                                    // minimum as its lower bound. In the relaxed mode, the upper
                                    // bound becomes 1000 times a non-zero fixed amount, or 1000
                                    // when there is none, and a relax constraint is added that has
                                    // only the minimum.
                                    foreach (var (Coefficient, SolverVariable) in highestCombinations)
                                    {
                                        var hasFixedAmount = fixedAmountsMaterials.TryGetValue(item, out var fixedAmount);
                                        var maxBoundRelax = hasFixedAmount && fixedAmount != 0.0 ? fixedAmount * 1000 : 1000;
                                        if (subOptimal)
                                        {
                                            maximumFilteredMinimum ??= Coefficient;
                                            model.Solver.SetVariableBound(SolverVariable!, stockMinRestriction, maxBoundRelax);
                                            CreateRelaxConstraint(SolverVariable!, stockMinRestriction, null, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                        }
                                        else
                                        {
                                            model.Solver.SetVariableBound(SolverVariable!, stockMinRestriction, null);
                                        }
                                    }

                                    break;
                                }

                                // Any other data type contributes only its own variable to the
                                // list detached from the transfer constraint.
                                default:
                                    subList = new List<SolverVariable?> { item.SolverVariable };
                                    break;
                            }

                            // The constraint name is the prefix plus the group key, which is the
                            // material id and site tuple as a string. This step runs for each
                            // item, so every item's list is removed from the same group
                            // constraint.
                            if (model.Solver.HasSolverConstraint(OutgoingTransferConst))
                            {
                                var findStockTransferConstraintName = OutgoingTransferConst + "_" + group.Key;
                                if (model.Solver.HasSolverConstraint(findStockTransferConstraintName))
                                {
                                    model.Solver.RemoveSolverConstraintFromVariable(findStockTransferConstraintName, subList);
                                }
                            }
                        }

                        // Ends the lambda body explicitly, so the local function below is only a
                        // declaration.
                        return;

                        // Returns true for every entry that is not an outgoing contract transfer,
                        // and for contract transfers with the same contract number as `current`.
                        // For example, with transfers for contracts A and B and a current item
                        // from A, only the B transfer is rejected.
                        bool XContractConstraint(MultiblendOptimizerGlobalConsumptionMaterialData mo, MultiblendOptimizerGlobalConsumptionMaterialData current)
                        {
                            return mo.MultiblendOptimizerGlobalConsumptionMaterialDataType != MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfContractMaterial || mo.ContractNumber == current.ContractNumber;
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Accumulates the formula's material amounts, scaled by the forecast, into an existing
    /// composition. An optimal solve writes into `globalComposition`, and any other status writes
    /// into `globalConsolidatedComposition`, so the caller must supply the dictionary that matches
    /// the status. Values add up across calls.
    /// </summary>
    private static void UpdateGlobalComposition(MultiblendFormula mainFormula,
                                                double forecast,
                                                SolverStatus solverStatus,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalComposition,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalConsolidatedComposition,
                                                HashSet<NorrorelTypedId>? usedIngredients = null)
    {
        // Every key built below carries the formula's site and no dimension.
        int? siteId = mainFormula.FormulaData.SiteId;
        var calculateGlobalComposition = (IDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalComposition, MaterialCalculation materialCalculation) =>
        {
            if (usedIngredients is not null && !usedIngredients.Contains(materialCalculation.MaterialTypedId))
            {//global composition is just used for display purposes, to skip calculations for from a perspective of multiple formula compositions unused ingredients.
                return;
            }

            var key = new MultiblendOptimizerGlobalUsedMaterial(materialCalculation.MaterialTypedId,
                                                                siteId,
                                                                null);

            var material = mainFormula.FormulaData.MaterialsById[key.MaterialTypedId];

            // A missing cost or net price counts as 0. The difference scales the amount by how far
            // the purchase cost would move.
            var profitCost = (materialCalculation.Cost ?? 0.0) - (mainFormula.FormulaData.NetPrice ?? 0.0);

            var value = (materialCalculation.Amount ?? 0.0);

            // For example, an amount of 10, a purchase cost of 200 and a profit cost of 20 give 10
            // × 220 / 200 = 11. A forecast of 3 then makes it 33. A profit cost of zero leaves the
            // amount unscaled.
            if (profitCost != 0.0)
            {
                value = value * ((material.PriceData!.PurchaseCost!.Value + profitCost) / material.PriceData!.PurchaseCost!.Value);
            }

            value = value * forecast;

            // A new material stores the value, and an existing one adds it to the stored total, so
            // repeated formulas and calls accumulate.
            globalComposition.AddOrUpdate(key, key => { return value; }, (key, oldvalue) => { return value + oldvalue; });
        };

        mainFormula.FormulaData.MaterialCalculations.ForEach(materialCalculation =>
        {
            if (solverStatus == SolverStatus.Optimal)
            {
                calculateGlobalComposition(globalComposition!, materialCalculation);
            }
            else
            {
                calculateGlobalComposition(globalConsolidatedComposition!, materialCalculation);
            }
        });
    }
}
}
