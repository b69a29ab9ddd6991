/*
 * Turns the min/max limits stored for contract materials, site transfers, priority-rule stock use
 * and site consumption into bounds on the solver variables of one dimension's sub-model. Each
 * method picks the global consumption material entries of the relevant type that have a solver
 * variable. It finds the matching limit by domain key or through the X* lookup helpers. It then
 * either sets hard variable bounds or, in sub-optimal mode, widens the bounds and hands the limit
 * to CreateRelaxConstraint, passing relaxVariables and globalConstraintsAsConstraint along. The
 * priority-rule step groups entries by material and site and uses HighestOfCombinations to choose
 * which variables to bound.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Optimization.Solvers;
using CalveTix.ApiClient;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Bounds each contract-material variable by its contract quantity and any matching constraint
    /// for this dimension and site, then prunes the constraint collection passed in. Example in
    /// sub-optimal mode: a contract quantity of 500 and a constraint maximum of 300 give a hard
    /// upper bound of 500, and the 300 is handed to CreateRelaxConstraint instead of becoming a
    /// hard bound.
    /// </summary>
    private void SetSiteContractConstraints(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, FormulaProjectContractMaterialConstraintCollection? contractMaterialConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable?> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {
        if (contractMaterialConstraints != null)
        {
            // Only constraints of this dimension take part; they are keyed by DomainKey, and
            // ToDictionary throws if two of them share a key.
            var contractMaterialConstraintsDictionary = contractMaterialConstraints.Where(x => x.DimensionId == mappedDimensionId).ToDictionary(x => x.DomainKey);

            // These two sets record which constraints and which materials were matched, for the
            // pruning step at the end.
            var activeContractConstraints = new HashSet<FormulaProjectContractMaterialConstraint>();
            var contractMaterialTypedIds = new HashSet<NorrorelTypedId>();
            foreach (var multiblendOptimizerGlobalConsumptionMaterialData in globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractMaterial && x.SolverVariable != null))
            {
                double? minimum = null;
                double? maximum = null;

                // The probe constraint is built only to compute the DomainKey for this material,
                // site and dimension; it is then replaced by the stored constraint, or by null
                // when none exists.
                var constraint = new FormulaProjectContractMaterialConstraint(multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId.DomainTypeName,
                    multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId.Id, multiblendOptimizerGlobalConsumptionMaterialData.SiteId, mappedDimensionId);

                constraint = contractMaterialConstraintsDictionary.GetValueForKey(constraint.DomainKey);
                if (constraint != null)
                {
                    activeContractConstraints.Add(constraint);
                }
                // The contract is found by material id in the shared global formula data, and its
                // Quantity is the cap for the variable.
                var contract = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById.GetValueForKey(multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId.Id);

                // Both limits come from _hasMinMaxLowerUpperLimit; the maximum call also receives
                // the contract quantity.
                minimum = _hasMinMaxLowerUpperLimit.ActualMinimum(constraint);
                maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(constraint, contract.Quantity);

                if (subOptimal)
                {
                    model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, null, contract.Quantity);

                    // A relax constraint is added only for a minimum or for a maximum tighter than
                    // the contract quantity; a maximum at or above the quantity adds nothing
                    // beyond the hard cap.
                    if (minimum != null || (maximum != null && maximum < contract.Quantity))
                    {
                        CreateRelaxConstraint(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, minimum, maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                    }
                }
                else
                {
                    model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, minimum, maximum);
                }

                // Records the material id for the site-wide check in the pruning step.
                contractMaterialTypedIds.Add(multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId);
            }

            // Removes in-use constraints of this dimension that no variable matched: site-specific
            // ones (SiteId not -1) never found by key, and ones with SiteId -1 whose material had
            // no contract-material entry. Because && binds tighter than ||, each SiteId test pairs
            // with its own membership test. The caller's collection is changed in place.
            contractMaterialConstraints.RemoveRange(contractMaterialConstraintsDictionary.Values
                .Where(x => x.Use && (x.SiteId != -1 && !activeContractConstraints.Contains(x) ||
                                     x.SiteId == -1 && !contractMaterialTypedIds.Contains(x.MaterialTypedId))));
        }
    }

    /// <summary>
    /// Generic over the transfer constraint type. createTransferConstraint builds a probe from
    /// ingredient id, site and from/to dimension ids so that its DomainKey can be looked up in
    /// materialTransferConstraints. Only entries of the given data type that have a solver variable
    /// are bounded, and only when a matching constraint exists and has Use set.
    /// </summary>
    private void SetSiteTransferConstraints<T>(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType, BlobValueCollection<T>? materialTransferConstraints, Func<NorrorelTypedId, int, int, int, T> createTransferConstraint
        , List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable?> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, IHasUseMinMaxLowerUpperLimit, new()
    {
        // Does nothing when the collection is null or empty.
        if (materialTransferConstraints.IsNotNullOrEmpty())
        {
            foreach (var multiblendOptimizerGlobalConsumptionMaterialData in globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == multiblendOptimizerGlobalConsumptionMaterialDataType && x.SolverVariable != null))
            {
                double? minimum = null;
                double? maximum = null;

                // Entries of a transfer type must carry both mapped dimension ids; .Value on a
                // null id throws InvalidOperationException.
                var constraint = createTransferConstraint(multiblendOptimizerGlobalConsumptionMaterialData.IngredientTypedId, multiblendOptimizerGlobalConsumptionMaterialData.SiteId,
                    multiblendOptimizerGlobalConsumptionMaterialData.MappedFromDimensionId!.Value, multiblendOptimizerGlobalConsumptionMaterialData.MappedToDimensionId!.Value);
                constraint = materialTransferConstraints.GetByDomainKey(constraint.DomainKey);

                if (constraint != null && constraint.Use)
                {
                    minimum = _hasMinMaxLowerUpperLimit.ActualMinimum(constraint);
                    maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(constraint);

                    // In sub-optimal mode with at least one limit, the variable is left without
                    // hard bounds and the limits go to CreateRelaxConstraint only; with no limits
                    // at all, the else branch passes the limits straight to the solver.
                    if (subOptimal && (minimum != null || maximum != null))
                    {
                        model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, null, null);
                        CreateRelaxConstraint(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, minimum, maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                    }
                    else
                    {
                        model.Solver.SetVariableBound(multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable, minimum, maximum);
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the priority rule is on, groups this dimension's entries by material and site. For each
    /// outgoing transfer in a group, it bounds either the transfer itself or the variables chosen
    /// by HighestOfCombinations. Fixed amounts from fixedAmountsMaterials cap or scale those
    /// bounds, and sub-optimal mode swaps hard limits for relax constraints.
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
            // Runs only if at least one of the stock, contract-stock or contract-material
            // collections is given.
            if (materialStockConstraints != null || materialContractStockConstraints != null || contractMaterialConstraints != null)
            {
                // Maps each material and site to the minima (ActualMinimum, or 0) of market
                // transfer constraints leaving this dimension. The values are deferred LINQ
                // sequences, evaluated each time they are read.
                var materialMarketTransferConstraintsMinimaByMaterialAndSite = materialMarketTransferConstraints
                    .Where(x => x.FromDimensionId == mappedDimensionId)
                    .GroupBy(x => (x.MaterialTypedId, x.SiteId))
                    .ToDictionary(x => x.Key, x => x.Select(y => _hasMinMaxLowerUpperLimit.ActualMinimum(y) ?? 0));

                // Same lookup for stock transfer constraints leaving this dimension; it feeds the
                // SiteId -1 branch below.
                var materialContractStockTransferConstraintsMinimaByMaterialAndSite = materialStockTransferConstraints
                    .Where(x => x.FromDimensionId == mappedDimensionId)
                    .GroupBy(x => (x.MaterialTypedId, x.SiteId))
                    .ToDictionary(x => x.Key, x => x.Select(y => _hasMinMaxLowerUpperLimit.ActualMinimum(y) ?? 0));

                // Keeps entries that have no target dimension and a SiteId other than -1, and
                // entries whose source or target dimension is this one.
                var multiblendOptimizerGlobalConsumptionMaterialDatas = globalConsumptionMaterialDatas.Where(z =>
                    (z.MappedToDimensionId is null && z.SiteId != -1) || z.MappedFromDimensionId == mappedDimensionId || z.MappedToDimensionId == mappedDimensionId);

                // Formula, recipe and contract materials are keyed by MaterialTypedId and every
                // other type by IngredientTypedId. Entries of other types therefore join the group
                // whose MaterialTypedId equals their IngredientTypedId at the same site. Groups
                // with no solver variable are dropped.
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
                        foreach (var item in group.ToList())
                        {
                            IEnumerable<SolverVariable?> subList;
                            // The when guard applies only to the
                            // OutgoingTransferOfSiteStockMaterial label. The three other outgoing
                            // types always take this branch, and site-stock transfers take it only
                            // when neither the item nor any group member is a priority-rule
                            // variable.
                            switch (item.MultiblendOptimizerGlobalConsumptionMaterialDataType)
                            {
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfFormulaMarketOfferMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfRecipeMarketOfferMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfContractMaterial:
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial when !item.IsPriorityRuleSolverVariable && !group.Any(y => y.IsPriorityRuleSolverVariable):
                                {
                                    // Drops contract transfers whose contract number differs from
                                    // the item's; entries of every other type stay.
                                    var newGroup = group.Where(x => XContractConstraint(x, item)).ToList();

                                    if (item.MappedToDimensionId is not null && item.SiteId != -1)
                                    {
                                        // fixedAmount is 0 when the item has no entry, and
                                        // maxRuleAmount is the smaller of it and the variable's
                                        // current maximum. Example: fixed 120 and maximum 200 give
                                        // 120; with no fixed amount and a non-negative maximum it
                                        // is 0.
                                        var fixedAmount = fixedAmountsMaterials.GetValueOrDefault(item);
                                        var maxBound = GetMaxVariableValue(model.Solver, item.SolverVariable);
                                        var maxRuleAmount = new[] { fixedAmount, maxBound }.Min();

                                        // Coefficients are read from the model and rounded to four
                                        // decimals; variables whose coefficient rounds to 0, such
                                        // as 0.00004, are left out.
                                        var filteredGroup = newGroup.Select(x => (Coefficient: GetCoefficientFromVariable(model, x.SolverVariable), SolverVariable: x.SolverVariable))
                                                                    .Where(x => Math.Round(x.Coefficient, 4) != 0);

                                        // The target sum sits just below maxRuleAmount by the
                                        // relative CommonConstant.Tolerance; with a tolerance of
                                        // 0.01, 120 would give 118.8.
                                        var minimalSum = maxRuleAmount - (maxRuleAmount * CommonConstant.Tolerance);
                                        var constraints = HighestOfCombinations(filteredGroup, minimalSum);
                                        subList = constraints.highestCombination;

                                        // In sub-optimal mode the hard upper bound is a thousand
                                        // times the fixed amount (120 gives 120000), and the [0,
                                        // maxRuleAmount] limit goes to CreateRelaxConstraint. With
                                        // no fixed amount the hard bound collapses to [0, 0].
                                        if (subOptimal)
                                        {
                                            var maxBoundRelax = fixedAmount * 1000;
                                            model.Solver.SetVariableBound(item.SolverVariable, 0, maxBoundRelax);
                                            CreateRelaxConstraint(item.SolverVariable, 0, maxRuleAmount, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                        }
                                        else
                                        {
                                            // Outside sub-optimal mode the item is capped directly
                                            // at maxRuleAmount.
                                            model.Solver.SetVariableBound(item.SolverVariable, 0, maxRuleAmount);
                                        }
                                    }
                                    else if (item.SiteId != -1)
                                    {
                                        newGroup.AsParallel().ForEach(x =>
                                        {
                                            // Entries with a source dimension are matched against
                                            // stock transfer constraints, and the others against
                                            // stock constraints.
                                            var findStockConstraint = x.MappedFromDimensionId is not null ? XStockTransferConstraint(x, materialStockTransferConstraints) : XStockConstraint(x, materialStockConstraints);

                                            // The first argument is 1 when a stock constraint was
                                            // found and 2 otherwise. The minimum comes from that
                                            // stock constraint or, failing that, from
                                            // XMarketConstraint(x), defaulting to 0. The chosen
                                            // variables are returned in highestCombinations.
                                            HighestOfCombinations(findStockConstraint is not null ? 1 : 2, findStockConstraint is not null ? _hasMinMaxLowerUpperLimit.ActualMinimum(findStockConstraint) ?? 0 : _hasMinMaxLowerUpperLimit.ActualMinimum(XMarketConstraint(x)) ?? 0, model.Solver, newGroup, out var highestCombinations);
                                            foreach (var (Coefficient, SolverVariable) in highestCombinations)
                                            {
                                                if (subOptimal)
                                                {
                                                    // Skips variables already in
                                                    // globalConstraintsAsConstraint, so a variable
                                                    // relaxed earlier gets no second relax constraint
                                                    // here.
                                                    if (!globalConstraintsAsConstraint.ContainsKey(SolverVariable!))
                                                    {
                                                        // The fixed amount is that of the item, not of x; 0
                                                        // gives a cap of 1000, and 35 gives 35000.
                                                        var fixedAmount = fixedAmountsMaterials.GetValueOrDefault(item);
                                                        var maxBoundRelax = fixedAmount == 0 ? 1000 : fixedAmount * 1000;
                                                        model.Solver.SetVariableBound(SolverVariable!, 0, maxBoundRelax);
                                                        CreateRelaxConstraint(SolverVariable!, 0, 0, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                                    }
                                                }
                                                else
                                                {
                                                    // Outside sub-optimal mode each chosen variable is
                                                    // fixed at zero.
                                                    model.Solver.SetVariableBound(SolverVariable!, 0, 0);
                                                }
                                            }
                                        });

                                        subList = newGroup.Select(x => x.SolverVariable);
                                    }
                                    else
                                    {
                                        // Entries with SiteId -1 keep their whole filtered group
                                        // in subList and get bounds from contract-stock limits.
                                        subList = newGroup.Select(x => x.SolverVariable);

                                        newGroup.AsParallel().ForEach(x =>
                                        {
                                            // Sums the stock-transfer minima for x's material and
                                            // site; a missing key or empty sequence gives 0, while
                                            // minima of 10 and 15 give 25.
                                            var minimum = materialContractStockTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((x.MaterialTypedId, x.SiteId), []).DefaultIfEmpty().Sum();
                                            // The maximum comes from XContractStockConstraint(x),
                                            // with x.Amount passed along.
                                            var maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(XContractStockConstraint(x), x.Amount);

                                            if (maximum == null)
                                            {
                                                model.Solver.SetVariableBound(x.SolverVariable!, minimum, null);
                                            }
                                            else
                                            {
                                                if (subOptimal)
                                                {
                                                    model.Solver.SetVariableBound(x.SolverVariable!, null, null);
                                                    // The pattern "0 or var _" matches any value, so the
                                                    // scaling depends only on whether x's type is in
                                                    // InvoiceConstants.OutgoingStockTransferMaterialDataTypes.
                                                    if (maximum is 0 or var _ && InvoiceConstants.OutgoingStockTransferMaterialDataTypes.Contains(x.MultiblendOptimizerGlobalConsumptionMaterialDataType))
                                                    {
                                                        // A zero maximum becomes ten times
                                                        // CheckMaxBoundDouble, and any other maximum is
                                                        // multiplied by ten (40 becomes 400) before
                                                        // CreateRelaxConstraint receives it.
                                                        maximum = maximum == 0 ? CheckMaxBoundDouble * 10 : maximum.Value * 10;
                                                    }
                                                }
                                                else
                                                {
                                                    model.Solver.SetVariableBound(x.SolverVariable!, 0, 0);
                                                }
                                            }

                                            // minimum is a non-nullable sum, so in sub-optimal
                                            // mode this test always holds and the relax constraint
                                            // gets the possibly scaled maximum.
                                            if (subOptimal && (minimum != null || maximum != null))
                                            {
                                                CreateRelaxConstraint(x.SolverVariable!, minimum, maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                            }
                                            else
                                            {
                                                // Outside sub-optimal mode the variable ends with
                                                // lower bound 0 and the contract-stock maximum as
                                                // its upper bound.
                                                model.Solver.SetVariableBound(x.SolverVariable!, 0, maximum);
                                            }
                                        });
                                    }

                                    break;
                                }

                                // Priority-rule site-stock transfers: the chosen variables get the
                                // stock minimum as their lower bound.
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial when item.IsPriorityRuleSolverVariable && group.Any(y => y.IsPriorityRuleSolverVariable):
                                {
                                    var newGroup = group.Where(x => XContractConstraint(x, item)).ToList();
                                    subList = newGroup.Select(x => x.SolverVariable);

                                    // Uses the stock constraint of the first priority-rule
                                    // site-stock transfer in the group; its minimum, or 0 if none
                                    // results, is the lower bound for every chosen variable.
                                    var findStockConstraint = newGroup.Where(x => x.IsPriorityRuleSolverVariable).Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial).Select(XStockConstraint).FirstOrDefault();
                                    var stockMinRestriction = _hasMinMaxLowerUpperLimit.ActualMinimum(findStockConstraint) ?? 0;

                                    HighestOfCombinations(1, stockMinRestriction, model.Solver, newGroup, out var highestCombinations);

                                    double? maximumFilteredMinimum = null;
                                    // If market transfers leaving this dimension carry minima for
                                    // the item's material and site, the choice is redone with
                                    // their sum and replaces the one above. maximumFilteredMinimum
                                    // then holds the largest coefficient in that result.
                                    if (materialMarketTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((item.MaterialTypedId, item.SiteId), []).Any())
                                    {
                                        HighestOfCombinations(1, materialMarketTransferConstraintsMinimaByMaterialAndSite.GetValueOrDefault((item.MaterialTypedId, item.SiteId)).DefaultIfEmpty().Sum(), model.Solver, newGroup, out highestCombinations);
                                        maximumFilteredMinimum = highestCombinations.Max(x => x.Coefficient);
                                    }
                                    foreach (var (Coefficient, SolverVariable) in highestCombinations)
                                    {
                                        var hasFixedAmount = fixedAmountsMaterials.TryGetValue(item, out var fixedAmount);
                                        // The relax cap is a thousand times a nonzero fixed amount
                                        // of the item, and 1000 otherwise; a fixed amount of 80
                                        // gives 80000.
                                        var maxBoundRelax = hasFixedAmount && fixedAmount != 0.0 ? fixedAmount * 1000 : 1000;
                                        if (subOptimal)
                                        {
                                            // Only the first chosen coefficient is stored, and
                                            // only when the market branch left the value null.
                                            maximumFilteredMinimum ??= Coefficient;
                                            // Hard bounds run from the stock minimum to the relax
                                            // cap, with a relax constraint carrying that minimum
                                            // and no maximum.
                                            model.Solver.SetVariableBound(SolverVariable!, stockMinRestriction, maxBoundRelax);
                                            CreateRelaxConstraint(SolverVariable!, stockMinRestriction, null, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                                        }
                                        else
                                        {
                                            // Outside sub-optimal mode there is only a hard lower
                                            // bound at the stock minimum.
                                            model.Solver.SetVariableBound(SolverVariable!, stockMinRestriction, null);
                                        }
                                    }

                                    break;
                                }

                                default:
                                    // Any other type, including direct uses, contributes only its
                                    // own variable and gets no bounds in this step.
                                    subList = new List<SolverVariable?> { item.SolverVariable };
                                    break;
                            }

                            // The variables chosen in subList are governed by the rule above; this
                            // model builds no outgoing-transfer constraint per material and site
                            // that they would have to be taken out of.
                        }

                        // Ends the per-group action; the local function below runs only when
                        // called from the switch.
                        return;

                        // True for any entry that is not a contract transfer, and for contract
                        // transfers whose ContractNumber equals the current item's.
                        bool XContractConstraint(MultiblendOptimizerGlobalConsumptionMaterialData mo, MultiblendOptimizerGlobalConsumptionMaterialData current)
                        {
                            return mo.MultiblendOptimizerGlobalConsumptionMaterialDataType != MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfContractMaterial || mo.ContractNumber == current.ContractNumber;
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Hands formula-material consumption constraints to SetSiteConstraints with the false flag and
    /// the FormulaMaterial type; does nothing when no collection is given.
    /// </summary>
    private void SetSiteConsumptionConstraints(ISolver solver, SolverSubModel subModel, int? mappedDimensionId, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials, FormulaProjectMaterialConstraintCollection? materialConsumptionConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable?> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {
        if (materialConsumptionConstraints != null)
        {
            SetSiteConstraints(solver, subModel, mappedDimensionId, notAvailableMaterials, false, materialConsumptionConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterial, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, globalConsumptionMaterialDatas);
        }
    }
}
