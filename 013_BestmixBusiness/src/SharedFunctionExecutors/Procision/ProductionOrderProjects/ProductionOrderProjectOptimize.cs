/*
 * Runs the production-order optimization for a project and reports its status. Execute picks a
 * solver, maps the entity's used production orders onto the client-side shared state, and either
 * hands them straight to ProductionOrdersOptimizer or, for production-schedule projects, to
 * OptimizeProductionSchedule. That method simulates production round by round: per line it takes
 * the next order, selects those that can start before the earliest batch finishes, restricts their
 * lots, solves them with extra solver constraints, then books batches against lot quantities and
 * advances line times. Batch counts, quantities and lot quantities changed during the simulation
 * are restored in finally blocks. UpdateSharedState then copies the per-order results and lot
 * visual prices into the shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.Gurobi;
using Bestmix.Optimization.Solvers.HiGHS;
using Bestmix.Optimization.Solvers.Lindo;
using Bestmix.Optimization.Solvers.LpSolve55;
using Bestmix.Optimization.Solvers.scip;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction("ProductionOrderProjectOptimize")]
    public partial class ProductionOrderProjectOptimize : BestmixSharedFunctionExecutor<ProductionOrderProject>
    {
        /// <summary>
        /// Tolerance used to treat a quantity as zero, to skip negligible lot amounts, and to let a
        /// usage exceed available stock by a rounding margin, e.g. using 10.00005 of a lot with 10
        /// available still passes.
        /// </summary>
        private const double _tol = 0.0001;
        private const int _round = 3;

        /// <summary>
        /// Entry point of the shared function: args.PassThroughObject must hold the
        /// ProductionOrderProjectSharedState and args.Json the ProductionOrderProjectOptimizeArg;
        /// the response is Ok with the result, or Fail with the optimizer's token when the result
        /// reports validation errors.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {

            using var sw = new StopWatchTimer("ProductionOrderProjectOptimize END");
            sw.IntermediateResult("ProductionOrderProjectOptimize START");
            // The shared state travels as PassThroughObject, which is not serialized, so this
            // guard stops the function from running anywhere but in a client context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectOptimize requires ProductionOrderProjectSharedState");

            var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

            var argument = args.Json.FromJson<ProductionOrderProjectOptimizeArg>();
            Ensure.NotNull(argument, "SharedFunction ProductionOrderProjectOptimize requires ProductionOrderProjectOptimizeArg");

            TokenWithParameters token = null;

            ISolver solver;

            // SolverKind selects the concrete ISolver; each call creates a fresh instance, and a
            // kind without a case throws before any order is touched.
            switch (argument.SolverKind)
            {
                case SolverKind.Lpsolve:
                    solver = new Solver_lpsolve55();
                    break;
                case SolverKind.HiGHS:
                    solver = new Solver_HiGHS();
                    break;
                case SolverKind.SCIP:
                    solver = new Solver_scip();
                    break;
                case SolverKind.Lindo:
                    solver = new Solver_lindo();
                    break;
                case SolverKind.Gurobi:
                    solver = new Solver_gurobi();
                    break;
                default:
                    throw new System.Exception("Unknow solver");
            }

            // Only orders flagged Use are optimized, and each is replaced by the instance held in
            // sharedState.ProductionOrdersById, so mutations and results apply to the shared-state
            // objects.
            var productionOrders = Entity
              .ProductionOrders
              .Where(po => po.Use)
              .Select(po => sharedState.ProductionOrdersById[po.Id])
              .ToList();

            var productionOrdersOptimizer = new ProductionOrdersOptimizer(BusinessServices);
            // The second argument is passed as null; the others carry the sub-optimal,
            // ignore-combination and one-by-one options from the argument, plus the order ids
            // whose combination constraint is ignored.
            var optimizerSettings = new ProductionOrdersOptimizerSettings(argument.SubOptimal, null, argument.IgnoreCombinationConstraint, sharedState.ProductionOrderIdsWithIgnoredCombinationConstraints, argument.OneByOne);
            ProductionOrdersOptimizerOptimizeResult optimizerResult = null;
            // Production-schedule projects go through the batch-by-batch simulation; all other
            // optimization types are solved in one call with the same settings and sorting method.
            if (Entity.OptimizationType == BestmixFormulaOptimizationType.ProductionSchedule)
            {
                optimizerResult = await OptimizeProductionSchedule(solver, productionOrdersOptimizer, Entity, productionOrders, sharedState, argument.ProductionRules, optimizerSettings, sharedState.ProjectTemplate.SortingMethodName);
            }
            else
            {
                optimizerResult = await productionOrdersOptimizer.Optimize(solver, Entity, productionOrders, sharedState, argument.ProductionRules, optimizerSettings, sharedState.ProjectTemplate.SortingMethodName);
            }


            token = optimizerResult.Token;

            // A null token means success and maps to Optimal; the infeasible and sub-optimal
            // tokens map to their statuses; any other token, such as the precondition errors from
            // OptimizeProductionSchedule, leaves the status null.
            BestmixFormulaOptimizationStatus? optimizationStatus = null;
            if (token == null)
            {
                optimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
            }
            else if (token.Token == BestmixToken.ErrMsg_OptimizeInfeasible.Name)
            {
                optimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
            }
            else if (token.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
            {
                optimizationStatus = BestmixFormulaOptimizationStatus.Suboptimal;
            };

            var result = new ProductionOrderProjectOptimizeResult(optimizationStatus, optimizerResult.TotalPrice, optimizerResult.TotalPricePerWeightUnit, optimizerResult.ProductionOrderOptimizationResults, optimizerResult.ProductionOrderReportUnavailableMaterialsResults);
            // Runs before the return in both outcomes, so the shared state is refreshed even when
            // the response fails.
            UpdateSharedState(sharedState, optimizerResult, result, optimizerSettings.OneByOne);


            sw.IntermediateResult("ProductionOrderProjectOptimize ProductionOrderProjectOptimizer.Optimize done");
            // Failure is decided by result.ValidationErrors, not by the status; a failing response
            // carries the token instead of the result.
            return result.ValidationErrors ? FunctionResponse.Fail(token) : FunctionResponse.Ok(result);

        }

        /// <summary>
        /// Simulates a production schedule for orders that each have a line and a batch duration.
        /// After validating preconditions it repeatedly takes the next order on every line, decides
        /// which of them start before the earliest batch ends, narrows their usable lots, solves
        /// them with bin and lot-location constraints, and books as many batches as fit in time and
        /// lot stock. The loop ends when a line has no orders left or a solve returns a token, and
        /// the merged per-order results are returned.
        /// </summary>
        private async Task<ProductionOrdersOptimizerOptimizeResult> OptimizeProductionSchedule(ISolver solver, ProductionOrdersOptimizer productionOrdersOptimizer, ProductionOrderProject entity, List<ProductionOrder> allProductionOrders, ProductionOrderProjectSharedState sharedState, List<ProductionRule> productionRules, ProductionOrdersOptimizerSettings optimizerSettings, string sortingMethodName)
        {
            // Supplies ParameterForMeatMixId, which identifies the single meat-mix ingredient.
            var applicationSettings = new ApplicationSettings(this.Context);

            ProductionOrdersOptimizerOptimizeResult optimizerResult = null;
            List<Ingredient> meatMixIngredients = null;
            // Guards are checked in order: every order needs a production line, every order needs
            // a duration, the meat-mix parameter must be set, and exactly one cached ingredient
            // may carry that parameter. The first failure returns a result with its error token
            // and empty collections, so Execute leaves the status null and loads no order results.
            if (allProductionOrders.Any(x => !x.ProductionLineId.HasValue))
            {
                optimizerResult = new ProductionOrdersOptimizerOptimizeResult
                {
                    Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePoWithoutProductionLine),
                    ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>(),
                    ProductionOrderReportUnavailableMaterialsResults = new List<ProductionOrderReportUnavailableMaterialsResult>(),
                    LotVisualPriceOnProductByLotId = new List<KeyValuePair<int, double?>>(),
                    ProductionOrderInfeasibleConstraintRows = new List<FormulaInfeasibleConstraintRow>()
                };

            }
            else if (allProductionOrders.Any(x => !x.Duration.HasValue))
            {
                optimizerResult = new ProductionOrdersOptimizerOptimizeResult
                {
                    Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePoWithoutDuration),
                    ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>(),
                    ProductionOrderReportUnavailableMaterialsResults = new List<ProductionOrderReportUnavailableMaterialsResult>(),
                    LotVisualPriceOnProductByLotId = new List<KeyValuePair<int, double?>>(),
                    ProductionOrderInfeasibleConstraintRows = new List<FormulaInfeasibleConstraintRow>()

                };
            }
            else if (!applicationSettings.ParameterForMeatMixId.HasValue)
            {
                optimizerResult = new ProductionOrdersOptimizerOptimizeResult
                {
                    Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePoNoMeatMixParameter),
                    ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>(),
                    ProductionOrderReportUnavailableMaterialsResults = new List<ProductionOrderReportUnavailableMaterialsResult>(),
                    LotVisualPriceOnProductByLotId = new List<KeyValuePair<int, double?>>(),
                    ProductionOrderInfeasibleConstraintRows = new List<FormulaInfeasibleConstraintRow>()

                };
            }
            else if (!(meatMixIngredients = sharedState.ProcisionFormulaCache.IngredientsById.Values.Where(x => x.ParameterValues.Any(y => y.ParameterId == applicationSettings.ParameterForMeatMixId)).ToList()).Any())
            {
                // Reached when no ingredient in the formula cache has a value for the meat-mix
                // parameter; the assignment in the condition keeps the matching list for the count
                // check and the code lookup below.
                optimizerResult = new ProductionOrdersOptimizerOptimizeResult
                {
                    Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePoNoMeatMixIngredient),
                    ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>(),
                    ProductionOrderReportUnavailableMaterialsResults = new List<ProductionOrderReportUnavailableMaterialsResult>(),
                    LotVisualPriceOnProductByLotId = new List<KeyValuePair<int, double?>>(),
                    ProductionOrderInfeasibleConstraintRows = new List<FormulaInfeasibleConstraintRow>()
                };
            }
            else if (meatMixIngredients.Count > 1)
            {
                optimizerResult = new ProductionOrdersOptimizerOptimizeResult
                {
                    Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePoMultipleMeatMixIngredient),
                    ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>(),
                    ProductionOrderReportUnavailableMaterialsResults = new List<ProductionOrderReportUnavailableMaterialsResult>(),
                    LotVisualPriceOnProductByLotId = new List<KeyValuePair<int, double?>>(),
                    ProductionOrderInfeasibleConstraintRows = new List<FormulaInfeasibleConstraintRow>()
                };
            }
            else
            {
                // Entity.Memo holds the schedule data as JSON: shared-bin line groups with their
                // maximum material counts, the preferred order of meat-mix lot codes, and per line
                // the meat-mix lot codes that must not be used.
                var productionScheduleData = Entity.Memo.FromJson<ProductionScheduleData>();
                var allSharedBinLinesTemp = productionScheduleData.AllPossibleSharedBinLines;
                var meatMixLotsOrder = productionScheduleData.MeatMixLotsOrder;
                var unavailableMeatMixLotsPerLine = productionScheduleData.UnavailableMeatMixLotsPerLine.ToDictionary(x => x.Item1, x => x.Item2);
                var allSharedBinLines = new List<(HashSet<int>, int)>();
                foreach (var possibleSharedBinLines in allSharedBinLinesTemp)
                {
                    if (allProductionOrders.Any(x => possibleSharedBinLines.Item1.Contains(x.ProductionLineId.Value)))
                    {
                        allSharedBinLines.Add(possibleSharedBinLines);
                    }
                }

                // Lots of this ingredient are steered through meatMixLotsOrder and are excluded
                // from the lot-location rules below.
                var meatMixIngredientCode = meatMixIngredients.First().Code;

                var lotsById = sharedState.LotsById;

                var originalProductionOrdersNrOfBatches = allProductionOrders.Select(x => (x, x.NrOfBatches)).ToList();
                // Batches still to schedule per order, decremented as the simulation produces
                // them; a missing NrOfBatches counts as 0.
                var productionOrdersNrOfBatches = allProductionOrders.ToDictionary(x => x, x => x.NrOfBatches.GetValueOrDefault());
                // Each order is scaled to a single batch for the solver: for 4 batches and
                // Quantity 400 the solver sees Quantity 100 with NrOfBatches 1, and the finally
                // block multiplies back using the saved count.
                allProductionOrders.ForEach(x =>
                {
                    x.IngoingQuantity = x.IngoingQuantity / x.NrOfBatches;
                    x.VisualIngoingQuantity = x.VisualIngoingQuantity / x.NrOfBatches;
                    x.VisualQuantity = x.VisualQuantity / x.NrOfBatches;
                    x.Quantity = x.Quantity / x.NrOfBatches;
                    x.NrOfBatches = 1;
                });
                // Snapshot of every lot's available and allocated quantity; the simulation deducts
                // from the live lots and the finally block puts these values back.
                var originalLotsAvailableAllocatedQuantiesByLotId = lotsById.Values.Select(x => (x, x.AvailableQuantity, x.AllocatedQuantity)).ToDictionary(x => x.x.Id, x => x);
                var batchDurationByPO = allProductionOrders.ToDictionary(x => x.Id, x => x.Duration.Value);
                var allProductionOrdersById = sharedState.ProductionOrdersById;
                // Simulated clock per order, in the same units as Duration, advanced by one batch
                // duration for each produced batch.
                var timeProducingByPOId = allProductionOrders.ToDictionary(x => x.Id, x => 0);
                // An order's location is the index of the first filtered line group containing its
                // line, so orders on lines of the same group share a location; an order whose line
                // is in no group throws below.
                var productionOrder2LocationDict = allProductionOrders.ToDictionary(x => x.Id, x => allSharedBinLines.FindIndex(y => y.Item1.Contains(x.ProductionLineId.Value)));
                if (productionOrder2LocationDict.Values.Any(x => x < 0))
                {
                    throw new System.Exception("This should not happen");
                }

                try
                {
                    // Time each line reached in the previous round; it becomes the start time of
                    // the line's next order.
                    var lineStartTimes = new Dictionary<int, int>();
                    // Limited-quantity lots that are available and already started, each mapped to
                    // the set of lines that have used them in the simulation; every set starts
                    // empty.
                    var startedLotByIds = lotsById.Where(x => !x.Value.HasUnlimitedQuantity && x.Value.IsAvailable && x.Value.IsStarted).Select(x => x.Value.Id).ToDictionary(x => x, x => new HashSet<int>());
                    // Every order starts with a zero-price result; rounds overwrite the entries of
                    // the orders they solve.
                    var allProductionOrderOptimizationResults = allProductionOrders.Select(x => new ProductionOrderOptimizationResult(x.Id, 0, false)).ToDictionary(x => x.ProductionOrderId);
                    // Lot id to the location that consumed it; once a limited, non-meat-mix lot is
                    // used at a location, other locations lose access to it in later rounds.
                    Dictionary<int, int> lotsOnLocation = new Dictionary<int, int>();
                    int nLines = allProductionOrders.Select(x => x.ProductionLineId.Value).Distinct().Count();
                    // Rounds continue while every line still has an unfinished order; once all
                    // orders of one line are fully produced and removed, the count drops and the
                    // simulation stops, even if other lines still have work.
                    while (allProductionOrders.Select(x => x.ProductionLineId.Value).Distinct().Count() == nLines)
                    {
                        // The round considers only the lowest-Sequence order still pending on each
                        // line, and each starts when its line last stopped.
                        var productionOrders = allProductionOrders.OrderBy(x => x.ProductionLineId.Value).ThenBy(x => x.Sequence).GroupBy(x => x.ProductionLineId.Value).Select(x => x.First()).ToList();
                        productionOrders.Select(x => (x.Id, x.ProductionLineId.Value)).ForEach(x => timeProducingByPOId[x.Id] = lineStartTimes.GetValueForKey(x.Value));

                        var batchesByPOId = productionOrders.ToDictionary(x => x.Id, x => 0);
                        // Per (main order, lot): the lot's material, the summed absolute amount
                        // for one batch including amounts from included orders, the main order's
                        // remaining batch count, and the lot's available quantity at collection
                        // time.
                        var lotUsages = new Dictionary<(int productionOrderId, int lotId), (int materialId, double quantityUsed, int nrOfBatches, double? availableQuantityBeforeUsage)>();
                        // Recursive walk: lot amounts of included orders are charged to the main
                        // order passed down, so a sub-recipe included by two main orders is
                        // counted under each of them.
                        void collectLotUsages(IEnumerable<ProductionOrder> productionOrders, ProductionOrder mainProductionOrder = null)
                        {
                            foreach (var productionOrder in productionOrders)
                            {
                                collectLotUsage(productionOrder, mainProductionOrder);
                            }
                        }
                        void collectLotUsage(ProductionOrder productionOrder, ProductionOrder mainProductionOrder)
                        {
                            if (mainProductionOrder == null)
                            {
                                mainProductionOrder = productionOrder;
                            }

                            foreach (var material in productionOrder.ProductionOrderLotComposition)
                            {
                                var lot = lotsById[material.Id];
                                if (!lotUsages.TryGetValue((mainProductionOrder.Id, lot.Id), out var lotUsage))
                                {
                                    lotUsages.Add((mainProductionOrder.Id, lot.Id), (lot.LinkedMaterialId, material.AmountAbsolute.Value, productionOrdersNrOfBatches[mainProductionOrder], lot.AvailableQuantity));
                                }
                                else
                                {
                                    // A lot reached through several paths accumulates into one
                                    // entry, e.g. 2 kg direct plus 3 kg via an included order
                                    // gives 5 kg.
                                    lotUsages[(mainProductionOrder.Id, lot.Id)] = (lotUsage.materialId, lotUsage.quantityUsed + material.AmountAbsolute.Value, lotUsage.nrOfBatches, lotUsage.availableQuantityBeforeUsage);
                                }
                            }

                            var includeproductionorders = productionOrder.ProductionOrderIncludeComposition.Select(x => allProductionOrdersById[x.Id]);
                            collectLotUsages(includeproductionorders, mainProductionOrder);
                        }

                        // Selects the orders taking part in this round by planning at most one
                        // batch each, always on the order with the earliest planned time. Planning
                        // stops once the earliest time belongs to an order already planned or
                        // without batches left, so orders starting after another's first batch
                        // ends wait. Example: A at 0 with duration 3 and B at 5: A is planned to
                        // 3, A is earliest again, so B waits; with A's duration 10, B is planned
                        // too.
                        var plannedTimeProducingByPOId = new Dictionary<int, int>(timeProducingByPOId);
                        while (batchesByPOId.Values.Any(x => x == 0))
                        {
                            // Orders outside this round get int.MaxValue so they are never chosen.
                            var productionOrderIdToOptimize = plannedTimeProducingByPOId.MinBy(kvp =>
                            {
                                if (!batchesByPOId.ContainsKey(kvp.Key))
                                {
                                    return int.MaxValue;
                                }

                                return kvp.Value;
                            }).Key;
                            var po = allProductionOrdersById[productionOrderIdToOptimize];
                            if (productionOrdersNrOfBatches[po] - batchesByPOId[productionOrderIdToOptimize] == 0 || batchesByPOId[productionOrderIdToOptimize] > 0)
                            {
                                break;
                            }

                            plannedTimeProducingByPOId[productionOrderIdToOptimize] += batchDurationByPO[productionOrderIdToOptimize];
                            batchesByPOId[productionOrderIdToOptimize]++;
                        }

                        // Orders with no planned batch sit out this round; their start times still
                        // bound how far batches of the others may run.
                        productionOrders.RemoveAll(x => batchesByPOId[x.Id] == 0);

                        // Collects every lot referenced in lot constraints of all pending orders
                        // and the orders they include, then drops started lots that no pending
                        // recipe references any more.
                        var lotsHash = new HashSet<int>();
                        var allProductionOrdersStack = new Stack<ProductionOrder>(allProductionOrders);
                        while (allProductionOrdersStack.Any())
                        {
                            var current = allProductionOrdersStack.Pop();
                            current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]).ForEach(allProductionOrdersStack.Push);
                            lotsHash.AddRange(current.ProductionOrderLotConstraints.Select(x => x.Id));
                        }

                        startedLotByIds.Keys.ToList().Where(x => !lotsHash.Contains(x)).ForEach(x => startedLotByIds.Remove(x));

                        // Each entry pairs a set of lines, a set of material ids and a maximum
                        // number of those materials; the solver callback limits material use per
                        // entry.
                        var binMaterialsList = new List<(HashSet<int> binLines, HashSet<NorrorelTypedId>, int)>();
                        foreach (var possibleLocationOnProductionLines in allSharedBinLines)
                        {
                            var maxNumberOfMaterials = possibleLocationOnProductionLines.Item2;
                            var lines = possibleLocationOnProductionLines.Item1;
                            var startedMaterials = startedLotByIds.Where(x => x.Value.Any(y => lines.Contains(y))).Select(x => lotsById[x.Key].LinkedMaterialTypedId).ToHashSet();

                            lotsHash = new HashSet<int>();
                            var productionOrdersStack = new Stack<ProductionOrder>(productionOrders.Where(x => lines.Contains(x.ProductionLineId.Value)).ToList());
                            while (productionOrdersStack.Any())
                            {
                                var current = productionOrdersStack.Pop();
                                current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]).ForEach(productionOrdersStack.Push);
                                lotsHash.AddRange(current.ProductionOrderLotConstraints.Select(x => x.Id));
                            }

                            var availableMaterialsOnLine = lotsHash.Select(x => lotsById[x]).Where(x => !x.HasUnlimitedQuantity && x.IsAvailable && !startedMaterials.Contains(x.LinkedMaterialTypedId)).Select(x => x.LinkedMaterialTypedId).Distinct().ToHashSet();
                            var numberThatCanBeUsed = maxNumberOfMaterials - startedMaterials.Count;
                        }

                        // Records each lot constraint whose UserAvailable is switched off, with
                        // its previous value, so the finally after the solve can restore it; the
                        // UserAvailable != false filters keep a constraint from being recorded
                        // twice.
                        var backupLotsAvailability = new List<(MaterialConstraint, bool?)>();
                        foreach (var po in productionOrders)
                        {

                            // Lots whose codes are listed as unavailable for an order's line are
                            // switched off in that order and in every order it includes.
                            if (unavailableMeatMixLotsPerLine.TryGetValue(po.ProductionLineId.Value, out var lots))
                            {
                                var poStack = new Stack<ProductionOrder>();

                                poStack.Push(po);

                                while (poStack.Any())
                                {
                                    var current = poStack.Pop();

                                    var meatMixLotsPre = current.ProductionOrderLotConstraints.Where(x => x.Use && x.UserAvailable != false);

                                    // Matches constraints to lot codes through lotsById, so a
                                    // constraint is hit once per matching code entry.
                                    var meatMixLots = from materialConstraint in meatMixLotsPre
                                                      join lotCode in lots on lotsById[materialConstraint.Id].Code equals lotCode
                                                      select materialConstraint;

                                    meatMixLots.ForEach(x =>
                                    {
                                        backupLotsAvailability.Add((x, x.UserAvailable));
                                        x.UserAvailable = false;
                                    });

                                    var includeMaterialConstraints = current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]);
                                    includeMaterialConstraints.ForEach(poStack.Push);
                                }
                            }
                        }

                        // Second pass over each round order and the orders it includes: it limits
                        // which meat-mix lots stay usable and blocks lots already bound to a
                        // different location.
                        foreach (var productionOrder in productionOrders)
                        {
                            var location = productionOrder2LocationDict[productionOrder.Id];
                            var poStack = new Stack<ProductionOrder>();
                            poStack.Push(productionOrder);
                            while (poStack.Any())
                            {
                                var current = poStack.Pop();

                                // Usable lots whose code appears in meatMixLotsOrder, sorted by
                                // their position there; lots not listed are untouched.
                                var orderedMeatMixLots = (from materialConstraint in current.ProductionOrderLotConstraints.Where(x => x.Use && x.UserAvailable != false)
                                                          join lotCode in meatMixLotsOrder on lotsById[materialConstraint.Id].Code equals lotCode
                                                          select (materialConstraint, lotCode))
                                                          .OrderBy(x => meatMixLotsOrder.IndexOf(x.lotCode))
                                                          .ToList();

                                if (orderedMeatMixLots.Any())
                                {
                                    // Only the first lot in the preferred order stays usable, or
                                    // the first two when there are several and the first has less
                                    // than 100 available. Example: L1 with 80, L2 and L3 keep L1
                                    // and L2 and switch off L3; with L1 at 150 only L1 remains.
                                    var lotsToKeepAvailable = orderedMeatMixLots.Count > 1 && lotsById[orderedMeatMixLots.First().materialConstraint.Id].AvailableQuantity < 100 ? 2 : 1;
                                    orderedMeatMixLots.Skip(lotsToKeepAvailable).ForEach(x =>
                                    {
                                        if (x.materialConstraint.Use && x.materialConstraint.UserAvailable != false)
                                        {
                                            backupLotsAvailability.Add((x.materialConstraint, x.materialConstraint.UserAvailable));
                                            x.materialConstraint.UserAvailable = false;
                                        }
                                    });
                                }

                                // Lots used earlier at another location are switched off here, so
                                // such a lot is consumed at one location only across rounds.
                                if (lotsOnLocation.Any())
                                {
                                    current.ProductionOrderLotConstraints.Where(x => x.Use && x.UserAvailable != false && lotsOnLocation.TryGetValue(x.Id, out var lotLocation) && lotLocation != location).ForEach(x =>
                                    {
                                        backupLotsAvailability.Add((x, x.UserAvailable));
                                        x.UserAvailable = false;
                                    });
                                }

                                var includeMaterialConstraints = current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]);
                                includeMaterialConstraints.ForEach(poStack.Push);
                            }
                        }

                        // The try/finally undoes the availability switches above whether the solve
                        // succeeds or throws.
                        try
                        {
                        // The callback receives the main model, the sub-model and the solver
                        // columns per order id, and adds integer constraints to the sub-model
                        // before it is solved.
                        optimizerResult = await productionOrdersOptimizer.Optimize(solver, Entity, productionOrders, sharedState, productionRules, optimizerSettings, sharedState.ProjectTemplate.SortingMethodName, null, (model, subModel, solverColumnsByPODict) =>
                         {
                             var subModelMatrix = subModel.SolverMatrix;
                             int i = 0;
                             foreach (var binMaterials in binMaterialsList)
                             {
                                 // Columns whose material group is in the entry's material set and
                                 // whose order is on one of the entry's lines.
                                 var validSolverColumns = subModel.Columns.Where(x => binMaterials.Item2.Contains(x.MaterialTypedIdGroup) && binMaterials.Item1.Contains(allProductionOrdersById[x.MainEntityTypedId.Id].ProductionLineId.Value));
                                 var materialCount = binMaterials.Item3;
                                 // An entry allowing zero materials fixes those columns to 0 in
                                 // both the solver and the sub-model matrix, with no extra
                                 // variables.
                                 if (materialCount == 0)
                                 {
                                     foreach (var solverColumn in validSolverColumns)
                                     {
                                         model.Solver.SetVariableBound(solverColumn.SolverVariable, 0, 0);
                                         subModelMatrix.SetVariableBound(solverColumn.SolverVariable, 0, 0);
                                     }

                                     continue;
                                 }
                                 // Big-M bound: no material column can exceed the total Quantity
                                 // of the round's orders, which are one batch each at this point.
                                 var upperBoundOfUse = productionOrders.Sum(x => x.Quantity);

                                 SolverTerm solverTerm = null;
                                 foreach (var validSolverColumnGroup in validSolverColumns.GroupBy(x => x.MaterialTypedIdGroup))
                                 {
                                     var newVarID = validSolverColumnGroup.Key;
                                     // Per material group a binary variable is added with the
                                     // constraint sum of its columns minus M times the binary <=
                                     // 0, so any positive use forces the binary to 1; the binaries
                                     // are summed into solverTerm.
                                     var newVar = new SolverVariable($"x_{newVarID.Id}_Lines{String.Join('_', binMaterials.Item1)}_Use", 0, 1);
                                     newVar.SetInteger();
                                     subModelMatrix.AddVariable(newVar);
                                     SolverTerm.Add(ref solverTerm, newVar);
                                     var term = -upperBoundOfUse * newVar;
                                     validSolverColumnGroup.ForEach(x =>
                                     {
                                         SolverTerm.Add(ref term, x.SolverVariable);
                                     });
                                     subModelMatrix.AddConstraint(newVar.Name, term <= 0);
                                 }

                                 // Limits how many distinct materials the entry's lines may use,
                                 // e.g. with a limit of 2 at most two binaries can be 1; the
                                 // counter i only advances for entries with a non-zero limit.
                                 subModelMatrix.AddConstraint($"MaxIngredients{++i}_Lines{string.Join('_', binMaterials.Item1)}", solverTerm <= binMaterials.Item3);

                             }

                             // Big-M for the lot-location constraints: total ingoing quantity of
                             // the round's orders.
                             var upperBoundOfMixTotalAmountBetweenTwoBatches = productionOrders.Sum(x => x.IngoingQuantity);
                             // Limited-quantity lots whose material is not the meat-mix ingredient
                             // are restricted to a single location per solve.
                             var lotsToConsider = lotsById.Values.Where(x => !x.HasUnlimitedQuantity && ((IHasCode)x.LinkedMaterial).Code != meatMixIngredientCode);
                             foreach (var lot in lotsToConsider)
                             {
                                 var lotId = lot.Id;
                                 List<int> productionOrdersWithLot = new List<int>();

                                 // Finds round orders that can use the lot, directly or through
                                 // included orders; the break after a match ends that order's
                                 // search, so each order is listed at most once.
                                 foreach (var po in productionOrders)
                                 {
                                     var productionOrdersStack = new Stack<ProductionOrder>();
                                     productionOrdersStack.Push(po);
                                     while (productionOrdersStack.Any())
                                     {
                                         var current = productionOrdersStack.Pop();
                                         var includeProductionOrders = current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]);
                                         includeProductionOrders.ForEach(productionOrdersStack.Push);
                                         if (current.ProductionOrderLotConstraints.Any(x => x.Use && x.UserAvailable != false && x.Id == lotId))
                                         {
                                             productionOrdersWithLot.Add(po.Id);
                                             break;
                                         }
                                     }
                                 }

                                 // Constraints are only added when at least two orders on at least
                                 // two locations can use the lot and at least two locations
                                 // actually have solver columns for it.
                                 if (productionOrdersWithLot.Count >= 2)
                                 {
                                     var productionOrdersByLocation = productionOrdersWithLot.GroupBy(x => productionOrder2LocationDict[x]).ToList();
                                     if (productionOrdersByLocation.Count >= 2)
                                     {
                                         var solverColumns = productionOrdersByLocation.Select(x => (x.Key, x.SelectMany(y => solverColumnsByPODict[y].Where(z => z.MaterialTypedId.Id == lotId)).ToList())).ToList();
                                         if (solverColumns.Count(x => x.Item2.Any()) >= 2)
                                         {
                                             //1 value per location
                                             List<SolverVariable> vars = new List<SolverVariable>();
                                             foreach (var cols in solverColumns)
                                             {
                                                 var varname = $"b_{lot.Id}_loc_{cols.Key}_Use";
                                                 var locationUseVariable = new SolverVariable(varname, 0, 1);
                                                 locationUseVariable.SetInteger();
                                                 vars.Add(locationUseVariable);
                                                 subModelMatrix.AddVariable(locationUseVariable);
                                                 SolverTerm sum1 = null;
                                                 foreach (var col in cols.Item2)
                                                 {
                                                     SolverTerm.Add(ref sum1, col.SolverVariable);
                                                 }
                                                 // Per location, any use of the lot forces that
                                                 // location's binary to 1.
                                                 subModelMatrix.AddConstraint(varname, sum1 - upperBoundOfMixTotalAmountBetweenTwoBatches * locationUseVariable <= 0);
                                             }
                                             {
                                                 SolverTerm sum = null;
                                                 foreach (var var in vars)
                                                 {
                                                     SolverTerm.Add(ref sum, var);
                                                 }
                                                 // At most one location binary may be 1, so within
                                                 // one solve the lot is drawn at a single location.
                                                 subModelMatrix.AddConstraint($"b_{lot.Id}_MaxUse", sum <= 1);
                                             }
                                         }
                                     }
                                 }
                             }
                         });
                        }
                        finally
                        {
                        // Restores the recorded UserAvailable values in recording order.
                        foreach (var backupBinLot in backupLotsAvailability)
                        {
                            backupBinLot.Item1.UserAvailable = backupBinLot.Item2;
                        }
                        }

                        // A token from a round's solve ends the whole simulation: entries whose
                        // Price is still 0 are dropped, the token is cleared so Execute reports
                        // Optimal, and the loop exits keeping earlier rounds' results.
                        if (optimizerResult.Token != null)
                        {
                            allProductionOrderOptimizationResults.Where(x => x.Value.Price == 0).ToList().ForEach(x => { allProductionOrderOptimizationResults.Remove(x.Value.ProductionOrderId); });
                            optimizerResult.Token = null;
                            break;
                        }

                        // Binds each limited, non-meat-mix lot used in this round's solution to
                        // the location of the order using it, including through included orders;
                        // amounts at or below _tol count as unused.
                        foreach (var otherConsideredProductionOrder in productionOrders)
                        {
                            var location = productionOrder2LocationDict[otherConsideredProductionOrder.Id];
                            var productionOrdersStack2 = new Stack<ProductionOrder>();
                            productionOrdersStack2.Push(otherConsideredProductionOrder);
                            while (productionOrdersStack2.Any())
                            {
                                var current = productionOrdersStack2.Pop();
                                var includeProductionOrders = current.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder).Select(x => allProductionOrdersById[x.Id]);
                                includeProductionOrders.ForEach(productionOrdersStack2.Push);
                                foreach (var solcons in current.ProductionOrderLotComposition.Where(x => x.AmountAbsolute > _tol))
                                {
                                    var solcon = lotsById[solcons.Id];
                                    if (!solcon.HasUnlimitedQuantity && ((IHasCode)solcon.LinkedMaterial).Code != meatMixIngredientCode)
                                    {
                                        if (lotsOnLocation.TryGetValue(solcons.Id, out var existingLocation))
                                        {
                                            if (existingLocation != location)
                                            {
                                                // Reaching this means the solution drew a lot that
                                                // an earlier round bound to another location.
                                                throw new System.Exception("Lot was already used on another location and now used also on this location");
                                            }
                                        }
                                        lotsOnLocation[solcons.Id] = location;

                                    }
                                }

                            }
                        }

                        // This round's results replace the matching entries; an order solved again
                        // in a later round is overwritten by that round.
                        optimizerResult.ProductionOrderOptimizationResults.ForEach(x => { allProductionOrderOptimizationResults[x.ProductionOrderId] = x; });

                        // Collects per-batch lot usage of the round's orders, summed per main
                        // order, for the stock checks below.
                        collectLotUsages(productionOrders);
                        var lotUsagesByPOId = lotUsages.GroupBy(x => x.Key.productionOrderId).ToDictionary(x => x.Key, x => x.Select(y => (y.Key.productionOrderId, y.Key.lotId, y.Value.quantityUsed)).ToList());
                        // The earliest start among orders sitting out this round, or int.MaxValue
                        // when none waits; no batch may end after it.
                        int earliestStartOfWaitingProductionOrders = batchesByPOId.Where(x => x.Value == 0).Select(x => timeProducingByPOId[x.Key]).DefaultIfEmpty(int.MaxValue).Min();
                        // Counts batches actually produced in this round, per round order.
                        batchesByPOId = productionOrders.ToDictionary(x => x.Id, x => 0);
                        while (true)
                        {
                            // Picks the round order with the earliest simulated time; the
                            // descending sort by batch duration makes MinBy pick the longest batch
                            // on ties.
                            var productionOrderIdToProduce = timeProducingByPOId.OrderByDescending(kvp => batchDurationByPO[kvp.Key]).MinBy(kvp => batchesByPOId.ContainsKey(kvp.Key) ? kvp.Value : int.MaxValue).Key;
                            var productionOrderToProduce = allProductionOrdersById[productionOrderIdToProduce];
                            // Production stops when the chosen order has no batches left or its
                            // next batch would end after a waiting order starts. Example: A at 0
                            // with duration 3 and a waiting order at 7 gives batches ending at 3
                            // and 6, then 9 > 7 stops.
                            if (productionOrdersNrOfBatches[productionOrderToProduce] == 0 || timeProducingByPOId[productionOrderIdToProduce] + batchDurationByPO[productionOrderIdToProduce] > earliestStartOfWaitingProductionOrders)
                            {
                                break;
                            }

                            // A batch is produced only if every limited lot it uses still has
                            // enough quantity, allowing a _tol overshoot; otherwise the round's
                            // production stops.
                            var enoughLotQuantity = true;
                            var usages = lotUsagesByPOId[productionOrderIdToProduce];
                            foreach (var usage in usages)
                            {
                                var usedLot = lotsById[usage.lotId];
                                if (!usedLot.HasUnlimitedQuantity && usage.quantityUsed > usedLot.AvailableQuantity + _tol)
                                {
                                    enoughLotQuantity = false;
                                    break;
                                }
                            }

                            if (!enoughLotQuantity)
                            {
                                break;
                            }

                            foreach (var usage in usages)
                            {
                                var usedLot = lotsById[usage.lotId];
                                // Moves the batch's usage from available to allocated; leftovers
                                // below _tol are snapped to 0.
                                usedLot.AvailableQuantity -= usage.quantityUsed;
                                usedLot.AllocatedQuantity += usage.quantityUsed;
                                if (usedLot.AvailableQuantity < _tol)
                                {
                                    usedLot.AvailableQuantity = 0;
                                }
                            }

                            // When an order's last batch is produced it leaves
                            // allProductionOrders, so the next order in Sequence takes over its
                            // line in the next round.
                            timeProducingByPOId[productionOrderIdToProduce] += batchDurationByPO[productionOrderIdToProduce];
                            batchesByPOId[productionOrderIdToProduce]++;
                            productionOrdersNrOfBatches[productionOrderToProduce]--;
                            if (productionOrdersNrOfBatches[productionOrderToProduce] == 0)
                            {
                                allProductionOrders.Remove(productionOrderToProduce);
                            }
                        }

                        //update lot use
                        foreach (var kvp in lotUsages.Select(x => (x.Key.lotId, x.Value.quantityUsed)).GroupBy(x => x.lotId).ToDictionary(x => x.Key, x => x.Sum(y => y.quantityUsed)))
                        {
                            var lotId = kvp.Key;
                            var lot = lotsById[lotId];
                            // Every lot with planned usage above _tol in this round is marked
                            // started and gains the lines of the orders using it, whether or not
                            // all planned batches were produced.
                            if (kvp.Value > _tol && !lot.HasUnlimitedQuantity)
                            {
                                var updatedLotUsageSimulations = startedLotByIds.GetValueForKey(lotId) ?? new HashSet<int>();
                                updatedLotUsageSimulations.AddRange(lotUsages.Where(x => x.Key.lotId == lotId && x.Value.quantityUsed > _tol).Select(x => allProductionOrdersById[x.Key.productionOrderId].ProductionLineId.Value).ToHashSet());
                                startedLotByIds[lotId] = updatedLotUsageSimulations;
                            }
                        }

                        // Each line's next order starts at the time its current order reached.
                        productionOrders.Select(x => (x.ProductionLineId.Value, timeProducingByPOId[x.Id])).ForEach(x => lineStartTimes[x.Item1] = x.Item2);

                        // Started lots that are no longer available are forgotten.
                        startedLotByIds.Keys.ToList().ForEach(x =>
                        {
                            var lot = lotsById[x];
                            if (!lot.HasUnlimitedQuantity && !lot.IsAvailable)
                            {
                                startedLotByIds.Remove(x);
                            }
                        });
                    }

                    // Returns results for all orders, including zero-price entries for orders
                    // never solved unless a failing round removed them.
                    optimizerResult.ProductionOrderOptimizationResults = allProductionOrderOptimizationResults.Values.ToList();
                }
                finally
                {
                    // Restores NrOfBatches and rescales quantities with the saved count, e.g.
                    // Quantity 100 back to 400 for 4 batches; this runs even when the simulation
                    // throws.
                    originalProductionOrdersNrOfBatches.ForEach(x =>
                    {
                        x.Item1.NrOfBatches = x.Item2;
                        x.Item1.IngoingQuantity = x.Item1.IngoingQuantity * x.Item1.NrOfBatches;
                        x.Item1.VisualIngoingQuantity = x.Item1.VisualIngoingQuantity * x.Item1.NrOfBatches;
                        x.Item1.VisualQuantity = x.Item1.VisualQuantity * x.Item1.NrOfBatches;
                        x.Item1.Quantity = x.Item1.Quantity * x.Item1.NrOfBatches;
                    });
                    // Puts back every lot's available and allocated quantities, so stock deducted
                    // during the simulation does not persist.
                    originalLotsAvailableAllocatedQuantiesByLotId.Values.ForEach(x => { x.Item1.AvailableQuantity = x.AvailableQuantity; x.Item1.AllocatedQuantity = x.AllocatedQuantity; });
                }
            }

            return optimizerResult;

        }
        /// <summary>
        /// Replaces the shared state's optimization results and lot visual prices with the new
        /// ones.
        /// </summary>
        private static void UpdateSharedState(ProductionOrderProjectSharedState sharedState, ProductionOrdersOptimizerOptimizeResult optimizerResult, ProductionOrderProjectOptimizeResult result, bool oneByOne)
        {
            // Results are always cleared; they are reloaded only when the result has no validation
            // errors and either the status is not Infeasible or one-by-one mode is on.
            sharedState.OptimizationResultsByProductionOrderId.Clear();
            // when oneByOne option is not selected, do not load result to PO if calculation was infeasible.
            if (!result.ValidationErrors && (result.OptimizationStatusName != BestmixFormulaOptimizationStatus.Infeasible.Name || oneByOne))
            {
                foreach (var optimizationResult in optimizerResult.ProductionOrderOptimizationResults)
                {
                    sharedState.OptimizationResultsByProductionOrderId.Add(optimizationResult.ProductionOrderId, optimizationResult);
                }
            }
            // Lot visual prices are replaced regardless of status or validation errors.
            sharedState.LotVisualPriceOnProductByLotId.Clear();
            sharedState.LotVisualPriceOnProductByLotId.AddRange(optimizerResult.LotVisualPriceOnProductByLotId);
        }
    }
}
