/*
 * Builds mixed-integer solver constraints that tie one production order's use of each consecutive
 * or exhaustive lot to that lot's use in the production orders already modelled. The caller-owned
 * dictionaries hold, per lot, the variables created for earlier orders, and each call appends the
 * current order's variables. Calls must therefore follow the production order sequence, and later
 * orders are constrained against everything appended before them. Three helpers supply the
 * variables: a use binary cached per order and lot, a full-use binary over cumulative quantities,
 * and an OR-style cumulative binary over a list of variables.
 */
using System.Collections.Generic;
using Bestmix.Optimization.Solvers;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders {
    public partial class ProductionOrdersOptimizer {
        /// <summary>
        /// Adds, for each consecutive lot this order can draw from, a constraint that forbids using
        /// the lot again once an earlier order used it and the order just before this one did not.
        /// </summary>
        private void CreateConsecutiveLotsConstraints(SolverModel model, SolverSubModel subModel, Dictionary<(int ProductionOrderId, int LotId), SolverVariable> usedInProductionOrdersBinaries, HashSet<int> consecutiveLots, Dictionary<int, List<SolverVariable>> lotUsedInProductionOrdersBinariesConsecutive, ProductionOrder productionOrder, List<Lot> lots, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic, List<SolverColumn> solverColumns, double toleranceOnTotal) {
            if (consecutiveLots.Any()) {
                // Neither the consecutive nor the exhaustive rule is built when the min price per
                // reference nutrient option is on; the sub-model gets an error and no constraints
                // are added for this order.
                if (model.OptimizeMinPricePerRefNutr) {
                    subModel.Error = new(BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
                    return;
                }
                ISolverMatrix solverMatrix = subModel.SolverMatrix;
                // The join keeps only columns whose material constraint id equals a lot id, so a
                // listed lot with no column in this order is skipped. Grouping by lot gathers all
                // of that lot's columns into one entry.
                lots.Where(x => consecutiveLots.Contains(x.Id))
                    .Join(solverColumns,
                          x => x.Id,
                          x => x.MaterialConstraint.Id,
                          (lot, lotSolverColumn) => (lot, lotSolverColumn))
                    .GroupBy(x => x.lot, x => x.lotSolverColumn)
                    .ForEach(x => {
                        Lot lot = x.Key;
                        SolverVariable useBinary = LotUsedInProductionOrderBinary(solverMatrix, usedInProductionOrdersBinaries, productionOrder, productionOrderLotConstraintsDic, lot, x.ToList(), toleranceOnTotal);
                        // The list holds one use binary per earlier order, in call order; on the
                        // lot's first order it is empty and no constraint is added.
                        List<SolverVariable> useBinaries = lotUsedInProductionOrdersBinariesConsecutive.GetOrAddValueForKey(lot.Id, () => []);
                        if (useBinaries.Any()) {
                            SolverVariable previousUseBinary = LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, lot, useBinaries, "PrevUseCumul");
                            // With previousUseBinary = 1 (used in some earlier order) and Last = 0
                            // (unused in the order before), the constraint becomes use - 0 + 1 <=
                            // 1, so use = 0. With Last = 1, or no earlier use, use is free.
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}_CanUseCon{lot.Id}", useBinary - useBinaries.Last() + previousUseBinary <= 1);
                        }
                        // Appended after the constraint so the next order sees this binary as
                        // Last.
                        useBinaries.Add(useBinary);
                    });
            }
        }
        /// <summary>
        /// Adds exhaustive-lot constraints per linked material, relating each lot's cumulative use,
        /// its full consumption and its earlier use across orders. It also records each lot's
        /// earlier-use binary in solverVariableUseCumulBinaryPrevPerLot.
        /// </summary>
        private void CreateExhaustiveLotsConstraints(SolverModel model, SolverSubModel subModel, double totalWeightUntilNow, Dictionary<(int ProductionOrderId, int LotId), SolverVariable> usedInProductionOrdersBinaries, Dictionary<int, SolverVariable> solverVariableUseCumulBinaryPrevPerLot, HashSet<int> exhaustiveLots, Dictionary<int, List<SolverVariable>> lotUsedInProductionOrdersExhaustive, Dictionary<int, List<SolverVariable>> lotUsedInProductionOrdersBinariesExhaustive, ProductionOrder productionOrder, List<Lot> lots, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic, List<SolverColumn> solverColumns, double toleranceOnTotal) {
            if (exhaustiveLots.Any()) {
                if (model.OptimizeMinPricePerRefNutr) {
                    subModel.Error = new(BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
                    return;
                }
                ISolverMatrix solverMatrix = subModel.SolverMatrix;
                // Lots are grouped by their linked material, so the n-weighted constraint below is
                // sized by how many exhaustive lots share that material in this order.
                foreach (var materialGroup in lots
                    .Where(x => exhaustiveLots.Contains(x.Id))
                    .Join(solverColumns,
                          x => x.Id,
                          x => x.MaterialConstraint.Id,
                          (lot, lotSolverColumn) => (lot, lotSolverColumn))
                    .GroupBy(x => x.lot.LinkedMaterialTypedId)) {
                    List<IGrouping<Lot, SolverColumn>> result = [.. materialGroup
                        .GroupBy(x => x.lot, x => x.lotSolverColumn)];

                    // Example: three lots of one material give n = 2; a single lot gives n = 0,
                    // and the n-weighted constraint is not created.
                    int n = result.Count - 1;
                    bool createExhaustiveConstraint = n > 0;
                    List<(Lot Lot, List<SolverColumn> SolverColumn, SolverVariable SolverVariableUseCumulBinary,
                                    SolverVariable SolverVariableFullUseCumulBinary,
                                    SolverVariable SolverVariableUseCumulBinaryPrev)> exhaustiveLotsWithSolverColumnsExt = [.. result.Select(x => {
                        Lot lot = x.Key;
                        SolverVariable fullLotuseBinary = LotFullUsedInProductionOrdersCumulBinary(solverMatrix, totalWeightUntilNow, lotUsedInProductionOrdersExhaustive, productionOrder, productionOrderLotConstraintsDic, lot, x.ToList());
                        SolverVariable useBinary = LotUsedInProductionOrderBinary(solverMatrix, usedInProductionOrdersBinaries, productionOrder, productionOrderLotConstraintsDic, lot, x.ToList(), toleranceOnTotal);
                        // The dictionary indexer throws KeyNotFoundException unless the caller has
                        // already put an entry for this lot id.
                        SolverVariable useBinaryPrev = LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, lot, lotUsedInProductionOrdersBinariesExhaustive[lot.Id], "PrevUseCumul");
                        solverVariableUseCumulBinaryPrevPerLot[lot.Id] = useBinaryPrev;
                        List<SolverVariable> useBinaries = lotUsedInProductionOrdersBinariesExhaustive.GetOrAddValueForKey(lot.Id, () => []);
                        // Because use and full-use binaries are appended in pairs below, Last()
                        // here is the full-use binary from the previous order, not its use binary.
                        if (useBinaries.Any()) {
                            SolverVariable previousUseBinaries = LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, lot, useBinaries, "PrevUseCumulWithMaterial");
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}_CanUseExh{lot.Id}", useBinary - useBinaries.Last() + previousUseBinaries <= 1);
                        }
                        useBinaries.Add(useBinary);
                        useBinaries.Add(fullLotuseBinary);
                        // Reads back the variable stored for this lot a few lines above.
                        solverVariableUseCumulBinaryPrevPerLot.TryGetValue(x.Key.Id, out SolverVariable? solverVariableUseCumulBinaryPrev);
                        // UseCumul is the OR over this lot's list, which now also holds this
                        // order's use and full-use binaries. FullUseCumul is built over the
                        // quantity variables that the full-use helper accumulated for the lot.
                        return (
                            x.Key,
                            x.Select(y => y).ToList(),
                            LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, x.Key, lotUsedInProductionOrdersBinariesExhaustive[x.Key.Id], "UseCumul"),
                            LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, x.Key, lotUsedInProductionOrdersExhaustive[x.Key.Id], "FullUseCumul"),
                            solverVariableUseCumulBinaryPrev
                        );
                    })];
                    // In the comments below, e1 is UseCumul, e2 is FullUseCumul and e3 is the
                    // earlier-use cumul.
                    exhaustiveLotsWithSolverColumnsExt.ForEach(x => {
                        if (x.SolverVariableUseCumulBinaryPrev is not null) {
                            //  e2 <= e1 + e3
                            //  -e2 + e1 + e3 >= 0
                            //  e2 - e1 - e3 <= 0
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}_0", x.SolverVariableFullUseCumulBinary - x.SolverVariableUseCumulBinary - x.SolverVariableUseCumulBinaryPrev <= 0d);
                            //  e1 + e3 -1 <= e2
                            //  e1 + e3 - e2 -1 <= 0
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}_1", x.SolverVariableUseCumulBinary + x.SolverVariableUseCumulBinaryPrev - x.SolverVariableFullUseCumulBinary - 1d <= 0);
                            //  n*(1-e2) <= n*(1-e1) + n*(1-e3)
                            //  n-ne2 <= n-ne1+n-ne3
                            //  n-ne2-n+ne1-n+ne3 <= 0
                            //  ne1+ne3-ne2 <= n
                            if (createExhaustiveConstraint) {
                                // Example with n = 2: e1 = 1, e3 = 1 gives 2 + 2 - 2e2 <= 2, which
                                // requires e2 = 1.
                                solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}", (n * x.SolverVariableUseCumulBinary) + (n * x.SolverVariableUseCumulBinaryPrev) - (n * x.SolverVariableFullUseCumulBinary) <= n);
                            }
                        } else {
                            //  e2 <= e1
                            //  -e2 + e1 >= 0
                            //  e2 - e1 <= 0
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}_0", x.SolverVariableFullUseCumulBinary - x.SolverVariableUseCumulBinary <= 0d);
                            //  e1 + 0 - 1 <= e2
                            //  e1 + 0 - e2 - 1 <= 0
                            //  e1 - e2 - 1 <= 0
                            solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}_1", x.SolverVariableUseCumulBinary - x.SolverVariableFullUseCumulBinary - 1d <= 0);
                            //  n*(1-e2) <= n*(1-e1)
                            //  n-ne2 <= n-ne1
                            //  n-ne2-n+ne1 <= 0
                            //  ne1-ne2 <= 0
                            if (createExhaustiveConstraint) {
                                // Example with n = 2: e1 = 1 gives 2 - 2e2 <= 0, which requires e2
                                // = 1.
                                solverMatrix.AddConstraint($"RC{productionOrder.Id}Exhaust{x.Lot.Id}", (n * x.SolverVariableUseCumulBinary) - (n * x.SolverVariableFullUseCumulBinary) <= 0);

                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Creates a binary b for whether the lot's cumulative quantity over all orders so far
        /// reaches the quantity returned by AvailableQuantity, here A. It also extends the lot's
        /// shared quantity list with this order's columns.
        /// </summary>
        private static SolverVariable LotFullUsedInProductionOrdersCumulBinary(ISolverMatrix solverMatrix, double totalWeightUntilNow, Dictionary<int, List<SolverVariable>> lotUsedInProductionOrdersExhaustive, ProductionOrder productionOrder, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic, Lot lot, List<SolverColumn> lotSolverColumn) {
            SolverVariable fullLotuseBinary = new($"b_{productionOrder.Id}_{lot.Id}_FullUseCumul", 0, 1);
            fullLotuseBinary.SetInteger();
            solverMatrix.AddVariable(fullLotuseBinary);

            // Uses totalWeightUntilNow, unlike the per-order use binary, which uses this order's
            // quantity.
            double availableAndMinMaterialConstraintQuantity = AvailableQuantity(lot.AvailableQuantity, totalWeightUntilNow, productionOrderLotConstraintsDic.GetValueForKey(lot.Id));
            SolverTerm? term = null;
            List<SolverVariable> lotUseVariables = lotUsedInProductionOrdersExhaustive.GetOrAddValueForKey(lot.Id, () => []);
            // This mutates the caller's list, so the term below sums the lot's quantity variables
            // from this order and every earlier one.
            lotUseVariables.AddRange(lotSolverColumn.Select(x => x.SolverVariable));
            lotUseVariables.ForEach(x => SolverTerm.Add(ref term, x));
            // With b = 0 the cumulative sum must stay at or below A - _tol. With b = 1 this
            // relaxes to A - _tol + 1 and the next constraint needs sum >= A. Example: A = 500 and
            // b = 1 allow a sum from 500 to 501 - _tol.
            solverMatrix.AddConstraint($"RC{productionOrder.Id}_FullUseCumul{lot.Id}_0", term - fullLotuseBinary <= availableAndMinMaterialConstraintQuantity - _tol);
            solverMatrix.AddConstraint($"RC{productionOrder.Id}_FullUseCumul{lot.Id}_1", term - (availableAndMinMaterialConstraintQuantity * fullLotuseBinary) >= 0d);
            return fullLotuseBinary;
        }
        /// <summary>
        /// Returns the binary that is 1 exactly when this order draws from the lot. It is cached
        /// per (order id, lot id), so a repeat call returns the first variable and adds no
        /// constraints.
        /// </summary>
        private SolverVariable LotUsedInProductionOrderBinary(ISolverMatrix solverMatrix, Dictionary<(int ProductionOrderId, int LotId), SolverVariable> usedInProductionOrdersBinaries, ProductionOrder productionOrder, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic, Lot lot, List<SolverColumn> lotSolverColumns, double toleranceOnTotal) {
            var prodOrderIdLotId = (productionOrder.Id, lot.Id);
            SolverVariable? result = usedInProductionOrdersBinaries.GetValueForKey(prodOrderIdLotId);
            if (result is null) {
                result = new SolverVariable($"b_{productionOrder.Id}_{lot.Id}_Use", 0, 1);
                result.SetInteger();
                solverMatrix.AddVariable(result);
                // The upper limit comes from the order's quantity. Example: quantity 1000,
                // toleranceOnTotal 0.02 and evaporation factor 1.05 pass 1071 to
                // AvailableQuantity.
                double availableAndMinMaterialConstraintQuantity = AvailableQuantity(lot.AvailableQuantity, productionOrder.Quantity * (1 + toleranceOnTotal) * productionOrder.ProductEvaporationFactor, productionOrderLotConstraintsDic.GetValueForKey(lot.Id));
                SolverTerm? term = null;
                foreach (var x in lotSolverColumns) {
                    SolverTerm.Add(ref term, x.SolverVariable);
                }
                // If the binary is 0, the first constraint forces the lot's total in this order to
                // 0. If it is 1, the total must lie between _minimalUsage and the limit, so any
                // positive use at or above _minimalUsage forces the binary to 1.
                solverMatrix.AddConstraint($"RC{productionOrder.Id}Use{lot.Id}_0", term - (availableAndMinMaterialConstraintQuantity * result) <= 0);
                solverMatrix.AddConstraint($"RC{productionOrder.Id}Use{lot.Id}_1", term - _minimalUsage * result >= 0);
                usedInProductionOrdersBinaries.Add(prodOrderIdLotId, result);
            }
            return result;
        }
        /// <summary>
        /// Returns a variable equal to the OR of the given variables, named with the given suffix.
        /// A started lot gets a variable fixed to 1 when StartedLotUseFirst is set.
        /// </summary>
        private static SolverVariable LotUsedInProductionOrdersCumulBinary(ISolverMatrix solverMatrix, ProductionOrder productionOrder, Lot lot, List<SolverVariable> useBinaries, string name) {
            double lowerBound = (ProductionOrderHelper.StartedLotUseFirst && lot.IsStarted) ? 1 : 0;
            SolverVariable result = new($"b_{productionOrder.Id}_{lot.Id}_{name}", lowerBound, 1);
            // The fixed variable gets no constraint linking it to the list.
            if (lowerBound == 1) {
                solverMatrix.AddVariable(result);
            } else {
                // With a single entry the result is made equal to that entry, so no integrality is
                // needed.
                if (useBinaries.Count == 1) {
                    solverMatrix.AddVariable(result);
                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{name}{lot.Id}", 0 <= result - useBinaries.First() <= 0);
                } else {
                    result.SetInteger();
                    solverMatrix.AddVariable(result);
                    SolverTerm? term = null;
                    foreach (var x in useBinaries) {
                        SolverTerm.Add(ref term, x);
                    }
                    // For k entries: a sum of at least 1 forces the result above 0, hence to 1 as
                    // an integer. A sum of 0 forces the result to 0 through the second constraint.
                    // Example: entries 0, 1, 0 give 1 - 3r <= 0, so r = 1.
                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{name}{lot.Id}_0", term - (useBinaries.Count * result) <= 0);
                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{name}{lot.Id}_1", term - result >= 0);
                }
            }
            return result;
        }
    }
}
