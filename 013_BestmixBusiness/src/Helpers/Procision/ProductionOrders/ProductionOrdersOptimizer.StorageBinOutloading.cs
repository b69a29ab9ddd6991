/*
 * Builds the mixed-integer rules that make storage bins unload lot part by lot part in loading
 * order, and writes a solved model back into production order quantities, prices and a result
 * status. Create_StorageBinOutloadingPerPO runs once per production order and shares the lotsPart
 * dictionary between calls. Each call adds quantity variables and binary CanUse and FullUse
 * switches for the order, then appends its part variables to lotsPart, so later orders see the
 * earlier ones. Create_StorageBinOutloadingOverall reads the filled dictionary to cap each lot
 * part's use across orders. SolutionModel runs after solving and sets per-order amounts, prices,
 * totals and the result token.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Solver;
using static Bestmix.Business.Helpers.Procision.Lots.UnloadingHelper;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// The list order of each bin's lot parts is taken as the loading order, and each part's Part
    /// index must be 0 or 1 because the per-lot arrays built below have two slots.
    /// </summary>
    private static void Create_StorageBinOutloadingPerPO(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, ProductionOrderCanOptimize productionOrderCanOptimize, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsById, List<IGrouping<int, Lot>> lotsByStorageBinIds, Dictionary<int, List<LotPartExt>> lotPartsByStorageBinIds, Dictionary<int, List<SolverVariable[]>> lotsPart)
    {
        // When either bin collection is null or empty, the model is left unchanged and no error is
        // set.
        if (lotsByStorageBinIds != null && lotsByStorageBinIds.Any() && lotPartsByStorageBinIds != null && lotPartsByStorageBinIds.Any())
        {
            // Ordered outloading cannot be combined with optimizing the minimum price per
            // reference nutrient, so only the error is set and no variables or constraints are
            // added.
            if (model.OptimizeMinPricePerRefNutr)
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
            }
            else
            {
                // Columns are keyed by MaterialConstraint.Id and looked up with Lot ids, so a lot
                // takes part only if some column's constraint carries the same id.
                var columnsByLotId = solverColumns.GroupBy(x => x.MaterialConstraint.Id).ToDictionary(x => x.Key, x => x.ToList());
                var solverMatrix = subModel.SolverMatrix;
                var productionOrder = productionOrderCanOptimize.ProductionOrder;
                foreach (var lots in lotsByStorageBinIds)
                {
                    var storageBinId = lots.Key;
                    var lotListForStroageBin = lots.ToList();
                    var lotPartsForStorageBin = lotPartsByStorageBinIds.GetValueForKey(storageBinId);
                    if (lotPartsForStorageBin != null)
                    {
                        // A bin none of whose lots has a column is skipped completely: it gets no
                        // part variables and is not registered on the production order.
                        if (lotListForStroageBin.Any(x => columnsByLotId.ContainsKey(x.Id)))
                        {
                            productionOrderCanOptimize.LotPartsPerStorageBinId.Add(storageBinId, lotPartsForStorageBin.OfType<LotPart>());

                            var lotsParts = lotPartsForStorageBin.GroupBy(x => x.Lot).ToList();
                            foreach (var lotParts in lotsParts)
                            {
                                var lot = lotParts.Key;
                                // term starts as null and is built up through SolverTerm.Add by
                                // reference.
                                SolverTerm term = null;
                                var columns = columnsByLotId.GetValueForKey(lot.Id);
                                if (columns != null)
                                {
                                    columns.ForEach(column => { SolverTerm.Add(ref term, column.SolverVariable); });
                                }
                                foreach (var lotPart in lotParts)
                                {
                                    // The upper bound is the part's available quantity, and the
                                    // constraints below read it back through Maximum.
                                    lotPart.SolverVariable = new SolverVariable($"x_{productionOrder.Id}_{lot.Id}_part{lotPart.Part + 1}", 0, lotPart.AvailableQuantity);
                                    lotPart.SolverVariablePerProductionOrderId.Add(productionOrder.Id, lotPart.SolverVariable);
                                    solverMatrix.AddVariable(lotPart.SolverVariable);
                                    SolverTerm.Add(ref term, -lotPart.SolverVariable);
                                }
                                

                                if (term != null)
                                {
                                    // The lot's columns must sum to its parts; for example,
                                    // columns of 30 and 20 force the parts to total 50, such as 40
                                    // and 10. A lot without columns leaves only the negated parts,
                                    // so they are forced to zero.
                                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{lot.Id}_parts", 0d <= term <= 0d);
                                }
                            }

                            // The first part needs no CanUse switch because nothing is unloaded
                            // before it, and the last part needs no FullUse switch because nothing
                            // follows it.
                            var firstLoadingOrderofLotPart = lotPartsForStorageBin.First();
                            var lastLoadingOrderofLotPart = lotPartsForStorageBin.Last();
                            foreach (var lotPart in lotPartsForStorageBin)
                            {
                                var lot = lotPart.Lot;
                                if (lotPart != firstLoadingOrderofLotPart)
                                {

                                    SolverTerm term = lotPart.SolverVariable;
                                    lotPart.SolverVariableCanUse = new SolverVariable($"x_{productionOrder.Id}_{lot.Id}_part{lotPart.Part + 1}_CanUse", 0, 1);
                                    lotPart.SolverVariableCanUse.SetInteger();
                                    solverMatrix.AddVariable(lotPart.SolverVariableCanUse);
                                    // x − Maximum·CanUse ≤ 0 forces x to 0 while CanUse is 0 and
                                    // allows up to Maximum when it is 1. With a Maximum of 80,
                                    // CanUse = 1 lets x reach 80.
                                    SolverTerm.Add(ref term, -lotPart.SolverVariable.Maximum * lotPart.SolverVariableCanUse);
                                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{lot.Id}_part{lotPart.Part + 1}_CanUse", term <= 0d);
                                }
                                
                                if (lotPart != lastLoadingOrderofLotPart)
                                {
                                    SolverTerm term = lotPart.SolverVariable;
                                    // At this point lotsPart holds only arrays from orders handled
                                    // in earlier calls, because this order's arrays are appended
                                    // after this loop. The term therefore adds the same part's
                                    // usage by earlier orders to this order's usage.
                                    if (lotsPart.GetValueForKey(lot.Id)is{ } v1count)
                                    {
                                        foreach (var v1 in v1count)
                                        {
                                            // Indexing by Part selects the same part of the lot,
                                            // and null slots are skipped.
                                            if(v1[lotPart.Part] != null)
                                                SolverTerm.Add(ref term, v1[lotPart.Part]);
                                        }
                                    }
                                    
                                    lotPart.SolverVariableFullUse = new SolverVariable($"x_{productionOrder.Id}_{lot.Id}_part{lotPart.Part + 1}_FullUse", 0, 1);
                                    lotPart.SolverVariableFullUse.SetInteger();
                                    solverMatrix.AddVariable(lotPart.SolverVariableFullUse);
                                    SolverTerm.Add(ref term, -lotPart.SolverVariable.Maximum * lotPart.SolverVariableFullUse);
                                    // FullUse can be 1 only when the combined usage reaches
                                    // Maximum. With a Maximum of 100, an earlier use of 40 and 60
                                    // here give 100 − 100 = 0, which holds. With 50 here, 90 − 100
                                    // is negative, which forces FullUse to 0.
                                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{lot.Id}_part{lotPart.Part + 1}_FullUse", term >= 0d);
                                }
                            }

                            foreach (var lotParts in lotsParts)
                            {
                                var lot = lotParts.Key;
                                // The slot is chosen by Part, so a Part outside 0 or 1 would throw
                                // IndexOutOfRangeException.
                                var lst = new SolverVariable[2] {null, null};
                                foreach (var lotPart in lotParts)
                                {
                                    lst[lotPart.Part] = lotPart.SolverVariable;
                                }
                                // The append happens after the FullUse constraints, so this
                                // order's own variable is not counted twice in its own sums.
                                lotsPart.GetOrAddValueForKey(lot.Id, () => new List<SolverVariable[]>()).Add(lst);
                            }

                            LotPartExt lastPart = null;
                            foreach (var lotPart in lotPartsForStorageBin)
                            {
                                if (lastPart != null)
                                {
                                    // For each consecutive pair, the later part's CanUse cannot
                                    // exceed the earlier part's FullUse, so a part is used only
                                    // once its predecessor is fully consumed across orders. Both
                                    // switches exist here because the current part is not the
                                    // first and the previous part is not the last.
                                    solverMatrix.AddConstraint($"RC{productionOrder.Id}_{lotPart.Lot.Id}_part{lotPart.Part + 1}_MayUse", lotPart.SolverVariableCanUse - lastPart.SolverVariableFullUse <= 0d);
                                }
                                lastPart = lotPart;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must run after every per-order call has filled lotsPart.
    /// </summary>
    private static void Create_StorageBinOutloadingOverall(SolverSubModel subModel, Dictionary<int, List<SolverVariable[]>> lotsPart)
    {
        var solverMatrix = subModel.SolverMatrix;

        foreach (var lotPartContainer in lotsPart.Where(x=> true))
        {
            var terms = new SolverTerm[2];
            // Each slot keeps the Maximum of the last variable seen for that part, and each of
            // those variables was bounded by the part's available quantity.
            var maximumParts = new double?[2] {0, 0 };
            var count = new int[2];
            lotPartContainer.Value.ForEach(lotParts =>
            {
                for (var i = 0; i < 2; i++)
                {
                    if (lotParts[i] != null)
                    {
                        SolverTerm.Add(ref terms[i], lotParts[i]);
                        maximumParts[i] = lotParts[i].Maximum;
                        count[i]++;
                    }
                }
            });
            for (var i = 0; i < 2; i++)
            {
                // Only parts used by more than one order get a shared cap, because a single
                // order's variable is already limited by its own upper bound.
                if (count[i] > 1)
                {
                    // For example, two orders drawing part 1 with a Maximum of 100 get x_a + x_b ≤
                    // 100.
                    if(maximumParts[i]>0)
                        solverMatrix.AddConstraint($"Lot_{lotPartContainer.Key}_Part{i + 1}", terms[i] <= maximumParts[i]);
                }
            }
        }
    }

    /// <summary>
    /// Runs after solving and writes results into both the production orders and the result object.
    /// </summary>
    private async Task SolutionModel(SolverModel model, Optimizer optimizer, List<(ProductionOrderCanOptimize productionOrderCanOptimize, OverwritableCollection<PriceData> prices )> productionOrderCanOptimizeList, Dictionary<int, StorageBin> storageBinsById,
        List<IGrouping<int, Lot>> lotsByStorageBinIds, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, SolverSolution solverSolution, ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeresult, bool absolutePrice)
    {
        double totalPrice = 0, totalWeight = 0;

        productionOrdersOptimizerOptimizeresult.ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>();

        foreach (var t in productionOrderCanOptimizeList)
        {
            var productionOrderCanOptimize = t.productionOrderCanOptimize;
            // Fills the production order's material amounts from solverSolution.
            optimizer.GetMaterialAmounts(model, null, productionOrderCanOptimize, "", productionOrderCanOptimize, true, solverSolution, 1.0f, _ => { }, _ => { }, false);
            double totalQuantity = 0;
            Dictionary<int, double?> totalSubQuantities = null;
            double price = 0;
            var prices = t.prices.ToDictionary(x => x.LotId);
            // totalQuantity, price and totalSubQuantities are returned through ref.
            AccumulateAbsoluteComposition(productionOrderCanOptimize, 1.0f, false, 0, productionOrderCanOptimize, prices, ref totalQuantity, ref price, ref totalSubQuantities);

            if (productionOrderCanOptimize.HasTotalOnSub)
            {
                // A null evaporation factor counts as 1. For example, a total of 1000 with a
                // factor of 1.1 gives an ingoing quantity of 1100.
                productionOrderCanOptimize.ProductionOrder.Quantity = productionOrderCanOptimize.TotalWeight = totalQuantity;
                var evaporationFactor = productionOrderCanOptimize.ProductionOrder.ProductEvaporationFactor ?? 1.0f;
                productionOrderCanOptimize.ProductionOrder.IngoingQuantity = totalQuantity * evaporationFactor;

                UnitConverterComposition unitComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
                productionOrderCanOptimize.ProductionOrder.VisualQuantity = unitComposition.ConvertValueFromBaseToUnitSystem(totalQuantity);
                productionOrderCanOptimize.ProductionOrder.VisualIngoingQuantity = productionOrderCanOptimize.ProductionOrder.VisualQuantity * evaporationFactor;
            }
            else if (totalSubQuantities != null)
            {
                UnitConverterComposition unitComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
                foreach (var totalSubQuantity in totalSubQuantities)
                {
                    // Matching on CloneFromId as well as Id gives cloned includes the same basal
                    // quantity.
                    foreach (var po in productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(x => x.Id == totalSubQuantity.Key || x.CloneFromId == totalSubQuantity.Key))
                    {
                        po.ProductionOrder.BasalQuantity = totalSubQuantity.Value;
                        po.ProductionOrder.VisualBasalQuantity = unitComposition.ConvertValueFromBaseToUnitSystem(totalSubQuantity.Value);
                    }
                }
            }

            // Bin outloading is written back only for an optimal solution.
            if (solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
            {
                SolutionBinOutloading(productionOrderCanOptimize, storageBinsById, lotsByStorageBinIds, solverSolution);
            }

            // Because of short-circuit evaluation, IsSubOptimal is called only when the model's
            // SubOptimal mode is not None.
            var isSubOptimal = model.SubOptimal != SubOptimal.None && optimizer.IsSubOptimal(model, solverSolution, productionOrderCanOptimize, null);
            // TotalWeight is nullable, so the price per weight unit is null when no weight is set.
            productionOrdersOptimizerOptimizeresult.ProductionOrderOptimizationResults.Add(new ProductionOrderOptimizationResult(productionOrderCanOptimize.Id, price / productionOrderCanOptimize.TotalWeight, isSubOptimal));

            // A missing weight counts as zero in the overall total.
            totalWeight += productionOrderCanOptimize.TotalWeight ?? 0;
            totalPrice += price;

            // Syncs the included production orders and this order itself.
            productionOrderCanOptimize.Includes.Append(productionOrderCanOptimize).OfType<ProductionOrderCanOptimize>().ForEach(x => { x.SyncCompositionAfterOptimize(); });
            productionOrderCanOptimize.DeclarationConstraintSets = null;
        }

        if (solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
        {
            productionOrdersOptimizerOptimizeresult.ObjectiveValue = solverSolution.ObjectiveValue();
            productionOrdersOptimizerOptimizeresult.TotalPricePerWeightUnit = totalPrice / totalWeight;
            // absolutePrice selects the summed price instead of the price per weight unit. For
            // example, a price of 500 over a weight of 1000 gives 0.5 per unit.
            productionOrdersOptimizerOptimizeresult.TotalPrice = absolutePrice ? totalPrice : productionOrdersOptimizerOptimizeresult.TotalPricePerWeightUnit;
        }
        else
        {
            productionOrdersOptimizerOptimizeresult.ObjectiveValue = productionOrdersOptimizerOptimizeresult.TotalPrice = null;
        }

        // A null solution is treated as infeasible, and the suboptimal check runs only otherwise.
        // An optimal, non-suboptimal result leaves Token unchanged.
        if (solverSolution == null || solverSolution.Status == SolverStatus.Infeasible)
        {
            productionOrdersOptimizerOptimizeresult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible);
        }
        else if (optimizer.IsSubOptimal(model, solverSolution))
        {
            productionOrdersOptimizerOptimizeresult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSubOptimal);
        }
    }
}
