/*
 * Helpers for the production order optimizer that turn lot rules into solver data: they load
 * full-packaging lot packagings, collect per-order sets of ignored entries, decide whether a
 * tolerance on the total applies, add one range constraint per linked base material group, and
 * rank lots by date or by rule. The priority methods share the allPriorities dictionary, which
 * maps solver variables to numbered priority levels, and pass a running maxPriority counter from
 * call to call. The objective overload of SetPriorities must run after all levels are recorded,
 * because it folds them into the objective as weighted penalties.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.ProductionRules;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using System.Threading.Tasks;


namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public partial class ProductionOrdersOptimizer
    {
        private async Task<Dictionary<int, LotPackaging>> GetFullPackagingsById(List<ProductionRule> productionRules)
        {
            // Only rules of the FullPackaging subtype count; the HashSet removes duplicate entity
            // ids before the cache lookup.
            var lotPackagingIds = productionRules
                .Where(
                    x => x.DomainSubTypeName ==
                    BestmixProductionRuleSubType.FullPackaging.Name)
                .SelectMany(
                    x => x.RuleDefinitions,
                    (x, y) => y.EntityId)
                .ToHashSet();

            return (await _businessServices.DomainObjectCache.Cache<LotPackaging>(
                lotPackagingIds))
                .ToDictionary(x => x.Id);
        }

        private static Dictionary<NorrorelTypedId, HashSet<int>> GetIgnoreFullPackagingsByLotId(
            List<ProductionOrderCanOptimize> productionOrdersCanOptimize)
        {
            // Each optimizable order and each optimizable order it includes is keyed by its typed
            // id, so ToDictionary throws if the same order is reached twice; the values are the
            // ids of optimization infos marked to ignore complete packaging, which the tolerance
            // check looks up as lot ids.
            return productionOrdersCanOptimize
                .SelectMany(x => x.Includes.OfType<ProductionOrderCanOptimize>().Append(x))
                .ToDictionary(
                    x => x.GetTypedId(),
                    x => x.ProductionOrder.ProductionOrderOptimizationInfos.Where(
                        y => y.IgnoreCompletePackaging)
                    .Select(
                        y => y.Id).ToHashSet());
        }

        private static bool ToleranceOnTotalNeedsToBeApplied(
             double? toleranceOnTotal,
             NorrorelTypedId productionOrderTypedId,
             Dictionary<int, LotPackaging> fullPackagingsById,
             Dictionary<NorrorelTypedId, HashSet<int>> ignoreLotFullPackagingsByPOTypedId,
             Dictionary<int, Lot> lotsById)
        {
            // A null tolerance compares false, so it disables the check. Example: full packagings
            // {5, 7}, and this order's ignored lots use packaging 5, leaving {7}, so the result is
            // true; if they used both 5 and 7, nothing would remain and the result is false.
            return toleranceOnTotal > _tol
                && fullPackagingsById != null
                && fullPackagingsById.Any()
                && lotsById is not null
                && lotsById.Values.Any(x => x.LotPackagingId.HasValue)
                && fullPackagingsById.Keys.ToHashSet().Except(
                    ignoreLotFullPackagingsByPOTypedId.GetValueForKey(
                        productionOrderTypedId)?.Select(
                        lotId => lotsById.GetValueForKey(lotId)?.LotPackagingId)
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)).Any();
        }

        private void Create_FIFO_FEFO_Constraints(
            SolverModel model,
            SolverSubModel subModel,
            double totalWeight,
            int nrOfBatches,
            bool allNrOfBatchesEqual,
            List<Lot> lots,
            Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic,
            Dictionary<SolverVariable, HashSet<int>> allPriorities,
            Dictionary<int, LotPackaging> fullPackagingsById,
            Dictionary<NorrorelTypedId, HashSet<int>> ignoreFullPackagingsByPOTypedId,
            Func<Lot, long?> priorityFunc)
        {
            // This objective mode cannot be combined with the rule, so the sub-model gets an error
            // and no constraint is added.
            if (model.OptimizeMinPricePerRefNutr)
            {
                subModel.Error = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
                return;
            }

            var solverMatrix = subModel.SolverMatrix;
            // Columns are grouped by their material constraint id, which is then matched against
            // lot ids below.
            var columnsByLotId = subModel.Columns.GroupBy(x => x.MaterialConstraint.Id).ToDictionary(
                x => x.Key,
                x => x.ToList());

            // Lots are bucketed by linked base material, and a lot without columns carries a null
            // list, which the loop skips.
            lots
                .Where(lot => lot.LinkedBaseMaterialTypedId is not null)
                .Select(lot => (Lot: lot, Columns: columnsByLotId.GetValueForKey(lot.Id)))
                .GroupBy(x => x.Lot.LinkedBaseMaterialTypedId)
                .Select(x => x.ToList())
                .ForEach(sameLinkedBaseMaterialLots =>
                {
                    // Create a constraint per linked basematerial group such that
                    // the sum of the quantity multiplied by the powder factor for each uoq in each group
                    // must be between the min and max constraints of the basematerial for the production order
                    // uoq = unit of quantity
                    var materialConstraint = productionOrderLotConstraintsDic[sameLinkedBaseMaterialLots.First().Lot.Id];
                    // The bounds come from the first lot of the group only and apply to the summed
                    // variables of every lot in it.
                    SolverTerm quantitySum = null;
                    foreach (var (lot, columns) in sameLinkedBaseMaterialLots)
                    {
                        // Filter duplicate columns with the same variable: a duplicate is not added
                        // again.
                        var filteredColumns = new Dictionary<SolverVariable, SolverColumn>();
                        columns?.ForEach(column => filteredColumns.TryAdd(column.SolverVariable, column));
                        filteredColumns.Values.ForEach(column => SolverTerm.Add(ref quantitySum, column.SolverVariable));
                    }

                    solverMatrix.AddConstraint($"|FifoFefo|{sameLinkedBaseMaterialLots.First().Lot.LinkedBaseMaterialTypedId}|", materialConstraint.Minimum <= quantitySum <= materialConstraint.Maximum);
                });
        }

        private static Func<Lot, long?> BuildPriorityFunc(
            Func<Lot, DateTime?> dateFunc,
            IEnumerable<IntervalDetailValue> intervals,
            DateTime now,
            bool isFefo)
        {
            // A null interval list is treated as empty, and intervals without Days are dropped.
            var all  = intervals ?? Enumerable.Empty<IntervalDetailValue>();
            var active = all
                .Where(i => i.Days.HasValue)
                .ToList();

            // FEFO checks the shortest day limit first and FIFO the longest, so the first hit is
            // the tightest band that matches.
            var sorted = isFefo
                ? active.OrderBy(i => i.Days!.Value).ToList()
                : active.OrderByDescending(i => i.Days!.Value).ToList();

            if (sorted.Count == 0)
            {
                // Without intervals, the priority is the date truncated to the day, so earlier
                // dates rank first and lots of the same day tie.
                return lot =>
                {
                    var d = dateFunc(lot);
                    return d is null
                        ? (long?)null
                        : d.Value.Date.Ticks;
                };
            }

            return lot =>
            {
                var d = dateFunc(lot);
                if (d is null) return null;

                // FEFO measures days left until the date and FIFO measures days since it. Example
                // for FEFO with limits 30 (priority 1) and 90 (priority 2): a lot with 20 days
                // left gets 1, one with 60 days left gets 2, and one with 120 days left matches
                // neither.
                var days = isFefo
                    ? (d.Value - now).TotalDays
                    : (now - d.Value).TotalDays;

                foreach (var iv in sorted)
                    if (isFefo ? days <= iv.Days! : days >= iv.Days!)
                        return (long)iv.Priority;

                // Lots outside every interval get this large value, so they rank after any
                // interval priority below it.
                return long.MaxValue / 2;
            };
        }

        private static bool FulfillPriority(
            Dictionary<SolverVariable, HashSet<int>> allPriorities,
            List<SolverColumn> currentSolverColumns,
            List<SolverColumn> previousSolverColumns)
        {
            // Only the first column of each list is compared, so an empty list throws.
            var currentSolverColumn = currentSolverColumns.First();
            var previousSolverColumn = previousSolverColumns.First();

            // Levels that both variables share cancel out, and only the levels each variable
            // carries alone are compared.
            var intersection = (allPriorities
                .GetValueForKey(previousSolverColumn.SolverVariable) ?? new HashSet<int>())
                .Intersect(allPriorities.GetValueForKey(currentSolverColumn.SolverVariable) ?? new HashSet<int>());

            var currentPriorities = (allPriorities.GetValueForKey(previousSolverColumn.SolverVariable) ?? new HashSet<int>()).Except(intersection);
            var previousPriorities = (allPriorities.GetValueForKey(currentSolverColumn.SolverVariable) ?? new HashSet<int>()).Except(intersection);

            // Example: previous {1, 3} and current {3, 4} share 3, leaving previous {1} and
            // current {4}, so the comparison is 1 >= 4 and the result is false. Previous {2}
            // against current {1, 2} leaves previous empty, which counts as int.MaxValue, so the
            // result is true.
            return GetMaxPriority(currentPriorities) >= GetMaxPriority(previousPriorities);
        }

        private static int GetMaxPriority(IEnumerable<int> priorities)
        {
            if (priorities is not null && priorities.Any())
            {
                // lower priority is better, but optimizer minimizes the objective function,
                // therefore call Min instead of Max
                return priorities.Min();
            }
            // An empty or null set ranks as the worst level.
            return int.MaxValue;
        }

        private static int CreateStatusPriorities(SolverModel model, SolverSubModel subModel, List<Lot> lots, ProductionRule productionRule, int maxPriority, Dictionary<SolverVariable, HashSet<int>> allPriorities)
        {
            // Each status opens its own level, in rule definition order, and marks every lot that
            // does not have that status.
            foreach (var statusId in productionRule.RuleDefinitions.Select(x => x.EntityId))
            {
                maxPriority = SetPriorities(
                    model,
                    subModel,
                    lots,
                    maxPriority,
                    allPriorities,
                    x => x.StatusId != statusId);
            }

            return maxPriority;
        }

        private static int CreateStartedLotsPriorities(SolverModel model, SolverSubModel subModel, List<Lot> lots, int maxPriority, Dictionary<SolverVariable, HashSet<int>> allPriorities)
        {
            // One new level marks the lots that are not started.
            maxPriority = SetPriorities(
                    model,
                    subModel,
                    lots,
                    maxPriority,
                    allPriorities,
                    x => !x.IsStarted);

            return maxPriority;
        }

        private static int SetPriorities(SolverModel model, SolverSubModel subModel, List<Lot> lots, int maxPriority, Dictionary<SolverVariable, HashSet<int>> allPriorities, Func<Lot, bool> lotCondition)
        {
            // The level number grows even when no lot matches, so every call uses up one level.
            maxPriority++;

            // The join is on material and not on the lot, so every column of a material that has a
            // matching lot gets the level; the HashSet absorbs repeats.
            lots.Where(lotCondition)
                .Join(
                    subModel.Columns,
                    x => x.MaterialTypedId,
                    x => x.MaterialConstraint.MaterialTypedId,
                    (lot, column) => column)
                .ForEach(x => {
                    // In this mode the level is still used up, but no variable receives it and the
                    // sub-model carries an error.
                    if (model.OptimizeMinPricePerRefNutr)
                    {
                        subModel.Error = new TokenWithParameters(
                            BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
                        return;
                    }

                    allPriorities.GetOrAddValueForKey(x.SolverVariable, () => new HashSet<int>()).Add(maxPriority);
                });

            return maxPriority;
        }

        private static void SetPriorities(
            SolverSubModel subModel,
            double totalWeight,
            int maxPriority,
            Dictionary<SolverVariable, HashSet<int>> allPriorities)
        {
            // A negative maxPriority means no levels were created, and the objective stays as it
            // is.
            if (maxPriority >= 0)
            {
                var maxObj = 0.0;
                var term = subModel.Objective;
                while (term is not null)
                {
                    maxObj = Math.Max(maxObj, term.Coefficient);
                    term = term.Next();
                }
                // The base penalty is ten times the largest positive objective coefficient times
                // the total weight; if every coefficient is zero or negative, it is 0 and no
                // penalty is added.
                maxObj *= 10.0 * totalWeight;

                SolverTerm sumObj = null;
                term = subModel.Objective;
                while (term is not null)
                {
                    var objCoefficient = term.Coefficient;
                    var priorities = allPriorities.GetValueForKey(term.Variable);
                    if (priorities is not null)
                    {
                        var maxPriorityCost = maxObj;
                        // The highest level number gets the base penalty, and each lower number
                        // gets the previous penalty multiplied by maxPriority + 2, so
                        // earlier-created levels dominate. Example: maxPriority 1 and a base of
                        // 100 gives level 1 a penalty of 100 and level 0 a penalty of 300, so a
                        // variable on both levels gains 400.
                        for (var x = maxPriority; x >= 0; x--)
                        {
                            if (priorities.Contains(x))
                            {
                                objCoefficient += maxPriorityCost;
                            }
                            maxPriorityCost *= maxPriority + 2;
                        }
                    }
                    SolverTerm.Add(ref sumObj, objCoefficient * term.Variable);
                    term = term.Next();
                }

                // The objective is rebuilt term by term; variables without levels keep their
                // original coefficient.
                subModel.Objective = sumObj;
            }
        }
    }
}
