/*
 * Turns optimizer results for production orders into per-lot figures. It flattens production
 * orders that are nested through material constraints into a list of optimizable includes. It
 * writes funnel quantities and a funnel order for the lots in each storage bin from a solver
 * solution. It also walks nested compositions to build absolute quantities, per-sub totals and
 * price. Lot parts are mutated in place: their available quantity is reduced by what the solver
 * assigned to the current order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Optimization;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public partial class ProductionOrdersOptimizer
    {
        /// <summary>
        /// Walks depth-first. Each material constraint flagged as a production order is resolved by
        /// its Id, wrapped with its product and added to includes before its own nested orders, so
        /// parents precede children. A missing id in either dictionary throws KeyNotFoundException.
        /// A null pricelist id is passed on as 0.
        /// </summary>
        internal static void AddIncludedProductionOrders(Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder, int? ingredientPricelistId, Bestmix.Domain.NorrorelEnums.BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, System.Collections.Concurrent.ConcurrentDictionary<int, Bestmix.Domain.DomainObjects.Procision.ProductionOrder> productionOrdersById, System.Collections.Generic.IDictionary<int, Bestmix.Domain.DomainObjects.Formulas.Product> productsById, System.Collections.Generic.List<Bestmix.Domain.DomainObjectInterfaces.ICanOptimize> includes)
        {
            foreach (Bestmix.Domain.Blobs.MaterialConstraint item in Enumerable.Where<Bestmix.Domain.Blobs.MaterialConstraint>((IEnumerable<Bestmix.Domain.Blobs.MaterialConstraint>)productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints(), x => x.IsProductionOrder))
            {
                Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder2 = productionOrdersById[item.Id];
                Bestmix.Domain.DomainObjects.Formulas.Product product = productsById[productionOrder2.ProductId];
                Bestmix.Business.Helpers.Procision.ProductionOrders.ProductionOrderCanOptimize productionOrderCanOptimize = new ProductionOrderCanOptimize(productionOrder2, product, ingredientPricelistId.GetValueOrDefault(), optimizationType, allowedDeviation, null);
                includes.Add(productionOrderCanOptimize);
                AddIncludedProductionOrders(productionOrder2, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, includes);
            }
        }

        /// <summary>
        /// Adds the solver variables tied to a lot part. The variable stored under a production
        /// order id has the quantity that order draws from the part as its solved value.
        /// </summary>
        private class LotPartExt : UnloadingHelper.LotPart
        {

            public LotPartExt(UnloadingHelper.LotPart lotPart) : base(lotPart.Lot, lotPart.Part, lotPart.AvailableQuantity)
            {
                // Starts as an empty map, so a part with no variable for an order yields no lookup
                // result instead of a null dictionary.
                SolverVariablePerProductionOrderId = new Dictionary<int, SolverVariable>();
            }

            public SolverVariable SolverVariable
            {
                get;
                set;
            }

            public Dictionary<int, SolverVariable> SolverVariablePerProductionOrderId
            {
                get;
                set;
            }

            public SolverVariable SolverVariableCanUse
            {
                get;
                set;
            }

            public SolverVariable SolverVariableFullUse
            {
                get;
                set;
            }
        }

        private static void SolutionBinOutloading(ProductionOrderCanOptimize productionOrderCanOptimize, Dictionary<int, StorageBin> storageBinsById,
            List<IGrouping<int, Lot>> lotsByStorageBinIds, SolverSolution solverSolution)
        {
            ProductionOrder productionOrder = productionOrderCanOptimize.ProductionOrder;
            ProductionOrderOptimizationInfoCollection productionOrderOptimizationInfoCollection = productionOrder.ProductionOrderOptimizationInfos;

            // The reset is needed because funnel quantities are added to the existing value
            // further down and FunnelOrder is only set when empty, so values from an earlier call
            // would otherwise carry over.
            productionOrderOptimizationInfoCollection.ForEach(x =>
            {
                x.FunnelQuantity = null;//do not remove, necessary for funnel also for remaining lot parts
                x.FunnelOrder = null;
            });

            foreach (KeyValuePair<int, IEnumerable<UnloadingHelper.LotPart>> lotPartPerStorageBinId in productionOrderCanOptimize.LotPartsPerStorageBinId)
            {
                int storageBinId = lotPartPerStorageBinId.Key;
                StorageBin storageBin = storageBinsById.GetValueForKey(storageBinId);
                if (storageBin != null)
                {
                    IGrouping<int, Lot> lotsByStorageBinId = lotsByStorageBinIds.FirstOrDefault(x => x.Key == storageBinId);
                    if (lotsByStorageBinId != null)
                    {
                        List<UnloadingHelper.LotPart> lotParts = lotPartPerStorageBinId.Value.ToList();
                        // Every entry in the bin's list must really be a LotPartExt, or this cast
                        // throws InvalidCastException.
                        foreach (LotPartExt lotPart in lotParts)
                        {
                            SolverVariable solverVariable = lotPart.SolverVariablePerProductionOrderId.GetValueForKey(productionOrder.Id);
                            if (solverVariable != null)
                            {
                                double value = solverSolution.VariableValue(solverVariable);
                                // After this, AvailableQuantity holds what is left in the part
                                // once this order's solved usage is taken. The objects are shared,
                                // so the reduction persists beyond this call.
                                lotPart.AvailableQuantity -= value;
                            }
                        }
                        // serial outloading: start on outlet A, until all is empty (> part 0) then on outlet B (> part 1)
                        int part = Math.Abs(storageBin.StartOutlet.GetValueOrDefault() - 1d) < _tol ? 0 : 1;
                        // Only parts on the starting outlet with leftover above tolerance are
                        // kept, keyed by lot id. Two parts of one lot on the same outlet would
                        // make ToDictionary throw. For example, StartOutlet 1 selects part 0, and
                        // a null StartOutlet selects part 1.
                        Dictionary<int, double> remainingQuantityPerLotId = lotParts.Where(x => x.Part == part && x.AvailableQuantity > _tol)
                            .ToDictionary(x => x.Lot.Id, x => x.AvailableQuantity);
                        List<Lot> lotsByStorageBinIdSorted = lotsByStorageBinId.ToList();
                        double requiredQuantity = 0;
                        // Lots are visited in the order of the bin's group. Each lot adds its
                        // leftover, capped at its quantity scaled by StartOutlet, and the scale is
                        // capped at 1. Example: StartOutlet 0.5, lot quantity 100 and leftover 80
                        // add min(50, 80) = 50. With StartOutlet 2 the cap is the full 100.
                        foreach (Lot lot in lotsByStorageBinIdSorted)
                        {
                            // Lots with no leftover on the chosen outlet contribute nothing,
                            // because their looked-up value does not exceed tolerance.
                            double quantityAvailableInLot = remainingQuantityPerLotId.GetValueForKey(lot.Id);
                            if (quantityAvailableInLot > _tol)
                            {
                                double quantityOccupiedByLot = lot.Quantity.GetValueOrDefault() * Math.Min(1, storageBin.StartOutlet.GetValueOrDefault());
                                requiredQuantity += Math.Min(quantityOccupiedByLot, quantityAvailableInLot);
                            }
                        }

                        // Numbers the funnel order in the sequence lots are first reached within
                        // this bin.
                        int ix = 0;
                        // Assigns funnel quantities over all parts of the bin in list order, not
                        // only the chosen outlet, taking min(available, still required) from each
                        // part until the requirement is exhausted. With a null StartOutlet the
                        // requirement is 0. The first part with leftover then gets a funnel
                        // quantity of 0 and order 0, and the loop stops.
                        foreach (UnloadingHelper.LotPart lotPart in lotParts)
                        {
                            if (lotPart.AvailableQuantity > _tol)
                            {
                                // Infos are keyed by the lot id as a string. A lot with no info
                                // yet gets a new one added to the collection.
                                ProductionOrderOptimizationInfo productionOrderOptimizationInfo = productionOrderOptimizationInfoCollection.GetByDomainKey(lotPart.Lot.Id.ToString());
                                if (productionOrderOptimizationInfo == null)
                                {
                                    productionOrderOptimizationInfoCollection.Add(productionOrderOptimizationInfo = new ProductionOrderOptimizationInfo(lotPart.Lot.Id));
                                }
                                double outQuantity = Math.Min(lotPart.AvailableQuantity, requiredQuantity);
                                productionOrderOptimizationInfo.FunnelQuantity = productionOrderOptimizationInfo.FunnelQuantity.GetValueOrDefault() + outQuantity; //do not use += because a ZERO is taken als NULL then
                                // A lot reached through two parts keeps the order index of its
                                // first part, and its quantities are summed.
                                if (!productionOrderOptimizationInfo.FunnelOrder.HasValue)
                                {
                                    productionOrderOptimizationInfo.FunnelOrder = ix++;
                                }
                                requiredQuantity -= outQuantity;
                                // Stops once the requirement is within tolerance, so later parts
                                // keep whatever FunnelQuantity the reset gave them.
                                if (requiredQuantity <= _tol)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private double GetToleranceOnTotal(ProductionOrderTemplate productionOrderTemplate)
        {
            // A template value takes precedence. The settings value is used only when the template
            // has none.
            return productionOrderTemplate.ToleranceOnTotalQuantity ?? _toleranceOnTotalFromSettings;
        }

        private bool CheckOptimalLotAmount<T>(T x)
            where T : IHasMaterialTypedId, IHasUseMinMaxLowerUpperLimit
        {
            return _hasMinMaxLowerUpperLimit.HasRestriction(x, true);
        }

        /// <summary>
        /// Creates internal constraints for the current order, then recurses into each used
        /// production-order constraint. Each include is resolved through the root's
        /// GetSelfOrInclude. The final flag is true only while the current order is the root. The
        /// loop enumerates the constraints of the order passed in, even though the variable is
        /// reassigned inside it.
        /// </summary>
        private void CreateInternalMaterialConstraintsWithIncludes(ProductionOrderCanOptimize productionOrderCanOptimizeCurrent, ProductionOrderCanOptimize productionOrderCanOptimize,
            List<Lot> lots, Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper, ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeResult,
            Bestmix.Domain.Dtos.Solver.SubOptimal subOptimal, int? procisionReferenceNutrientId, bool reportUnavailableMaterials, bool recalculateDryMatter, int? referenceExternalConstraintId, double minTotalWeight)
        {
            CreateInternalMaterialConstraintsFromMaterialConstraints(productionOrderCanOptimizeCurrent, lots, lotIdToLinkedMaterialTypedIdMapper, productionOrdersOptimizerOptimizeResult,
                subOptimal, procisionReferenceNutrientId, reportUnavailableMaterials, recalculateDryMatter, referenceExternalConstraintId, minTotalWeight,
                productionOrderCanOptimizeCurrent == productionOrderCanOptimize);
            foreach (MaterialConstraint materialConstraint in productionOrderCanOptimizeCurrent.MaterialConstraints.Where(x => x.Use && x.IsProductionOrder))
            {
                productionOrderCanOptimizeCurrent = (ProductionOrderCanOptimize)productionOrderCanOptimize.GetSelfOrInclude(materialConstraint.MaterialTypedId);
                CreateInternalMaterialConstraintsWithIncludes(productionOrderCanOptimizeCurrent, productionOrderCanOptimize, lots, lotIdToLinkedMaterialTypedIdMapper,
                    productionOrdersOptimizerOptimizeResult, subOptimal, procisionReferenceNutrientId, reportUnavailableMaterials, recalculateDryMatter,
                    referenceExternalConstraintId, minTotalWeight);
            }
        }

        /// <summary>
        /// Converts nested compositions to absolute amounts in place. Each value is multiplied by
        /// the parent's amount. A production-order value recurses with its new amount as the
        /// multiplier, and any other value adds to the totals and the price. Example: an include at
        /// 0.3 under 1000 becomes 300, and its ingredient at 0.5 becomes 150, adding 150 to
        /// totalQuantity. hasTotalOnSub is ORed downward, so once set it stays on for all deeper
        /// levels. Sub totals are keyed by the nearest include's id, or by its CloneFromId when
        /// that is nonzero.
        /// </summary>
        private static void AccumulateAbsoluteComposition(ICanOptimize productionOrderCanOptimizeCurrent, double? amountAbsolute, bool hasTotalOnSub, int productionOrderBaseId,
            ProductionOrderCanOptimize productionOrderCanOptimize, Dictionary<int?, PriceData> prices,
            ref double totalQuantity, ref double price, ref Dictionary<int, double?> totalSubQuantities)
        {
            foreach (CompositionValue compositionValue in productionOrderCanOptimizeCurrent.Composition)
            {
                // AmountAbsolute and amountAbsolute must both be non-null. A null product makes
                // the following .Value throw InvalidOperationException.
                compositionValue.AmountAbsolute = compositionValue.AmountAbsolute * amountAbsolute;
                if (Math.Abs(compositionValue.AmountAbsolute.Value) < _tol)
                {
                    compositionValue.AmountAbsolute = 0d;
                }
                // Because amounts are now absolute, the base is switched to Absolute so
                // AmountOnBase matches.
                compositionValue.AmountOnBase = compositionValue.AmountAbsolute;
                compositionValue.AmountBaseName = BestmixAmountBase.Absolute.Name;
                if (compositionValue.IsProductionOrder)
                {
                    ICanOptimize include = productionOrderCanOptimize.GetSelfOrInclude(compositionValue.MaterialTypedId);
                    AccumulateAbsoluteComposition(include, compositionValue.AmountAbsolute, hasTotalOnSub | include.HasTotalOnSub,
                        include.CloneFromId == 0 ? include.Id : include.CloneFromId, productionOrderCanOptimize, prices,
                        ref totalQuantity, ref price, ref totalSubQuantities);
                }
                else
                {
                    totalQuantity += compositionValue.AmountAbsolute.GetValueOrDefault();
                    if (hasTotalOnSub)
                    {
                        // Created only when a sub total is first needed. Since it is passed by
                        // ref, the caller receives the new dictionary.
                        if (totalSubQuantities == null)
                        {
                            totalSubQuantities = new Dictionary<int, double?>();
                        }
                        totalSubQuantities[productionOrderBaseId] = totalSubQuantities.GetValueForKey(productionOrderBaseId).GetValueOrDefault() + compositionValue.AmountAbsolute.GetValueOrDefault();
                    }
                    // Adds amount times the visual price on product of the price entry for this
                    // composition id. When no price data is found, the term is 0.
                    price += compositionValue.AmountAbsolute.GetValueOrDefault() * (prices.GetValueForKey(compositionValue.Id)?.VisualPriceOnProduct).GetValueOrDefault();
                }
            }
        }
    }
}
