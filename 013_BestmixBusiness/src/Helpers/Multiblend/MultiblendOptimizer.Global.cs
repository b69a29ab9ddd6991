/*
 * Rolls solved multiblend results up into per-material figures. Contract and transfer constraints
 * feed consumption-weighted visual prices into a shared AveragePriceData dictionary, keyed by
 * material (or ingredient) and site. The sensitivity methods first clear, then fill, the cost
 * fields and lower/upper prices on material constraints, using the solver's duals. The aggregate
 * methods then sum site-specific constraints into site -1 rows that are found by DomainKey or
 * added to the same collection. Every method changes the passed dictionaries and collections in
 * place, so results from earlier calls remain unless a method overwrites them.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Adds every contract constraint that has a real site into averagePrices, under the
        /// contract's ingredient and that site; VisualPrice collects price × consumption and
        /// Consumption collects the consumption total.
        /// </summary>
        private static void CalculateContractPrices(
            int? mappedDimensionId,
            FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
            Dictionary<int, Contract> multiblendContractsById,
            RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
            double _tol,
            Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> averagePrices)
        {
            // Site -1 rows are excluded, so only per-site contract usage is priced.
            contractMaterialConstraints.Where(x => x.SiteId != -1)
                            .OrderBy(x => x.SiteId).ToList()
                            .ForEach(x =>
                            {
                                // Every remaining constraint's MaterialTypedId.Id must be a key of
                                // multiblendContractsById, otherwise the Dictionary indexer throws
                                // KeyNotFoundException.
                                var contract = multiblendContractsById[x.MaterialTypedId.Id];
                                var averagePriceKey = new MultiblendOptimizerGlobalUsedMaterial(
                                contract.IngredientTypedId, x.SiteId);

                                // A null result means this ingredient/site pair has no accumulator
                                // yet, so an empty one is created and stored for later rows with
                                // the same key.
                                var averagePriceData = averagePrices.GetValueForKey(averagePriceKey);
                                if (averagePriceData == null)
                                {
                                    averagePrices.Add(averagePriceKey, averagePriceData = new());
                                }

                                var consumption = x.Consumption ?? 0.0;
                                double visualPrice;
                                // The price counts only when the running total plus this row's
                                // consumption is not zero within _tol. Example: an empty
                                // accumulator, then consumption 10 at price 5, adds 50 and gives
                                // Consumption 10; a second row with consumption 4 at price 6 adds
                                // 24, giving VisualPrice 74 and Consumption 14.
                                if (Math.Abs(averagePriceData.Consumption + consumption) >= _tol)
                                {
                                    visualPrice = contract.PriceData.VisualPriceForSite(x.SiteId);
                                    // If the running consumption is still zero, any visual price
                                    // gathered so far is dropped, so the sum starts fresh with the
                                    // first row that has weight.
                                    if (Math.Abs(averagePriceData.Consumption) < _tol)
                                    {
                                        averagePriceData.VisualPrice = 0.0D;
                                    }
                                    visualPrice *= consumption;
                                }
                                else
                                {
                                    // A row that would leave the total consumption at zero
                                    // contributes no price, though its consumption is still added
                                    // below.
                                    visualPrice = 0.0D;
                                }
                                averagePriceData.VisualPrice += visualPrice;
                                averagePriceData.Consumption += consumption;
                            });
        }
        /// <summary>
        /// Does the same accumulation as CalculateContractPrices for transfers into
        /// mappedDimensionId, keyed by the transferred material and site, with the transfer's own
        /// VisualPrice as the price.
        /// </summary>
        private static void CalculateTransferPrices<T>(
            int? mappedDimensionId,
            BlobValueCollection<T> materialTransferConstraints,
            double _tol,
            Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> averagePrices)
                    where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, IHasConsumption, new()
        {
            // Keeps only transfers whose target dimension is mappedDimensionId and that carry a
            // real site.
            materialTransferConstraints
            .Where(x => x.ToDimensionId == mappedDimensionId && x.SiteId != -1)
            .OrderBy(x => x.SiteId).ToList()
            .ForEach(x =>
            {
                var averagePriceKey = new MultiblendOptimizerGlobalUsedMaterial(
            x.MaterialTypedId, x.SiteId);

                var averagePriceData = averagePrices.GetValueForKey(averagePriceKey);
                if (averagePriceData == null)
                {
                    averagePrices.Add(averagePriceKey, averagePriceData = new());
                }

                var consumption = x.Consumption ?? 0.0;
                // A missing visual price or consumption counts as 0.
                var addVisualPrice = x.VisualPrice ?? 0.0;
                // With non-zero total consumption, the price is weighted by consumption, as for
                // contracts. Otherwise a transfer between different dimensions adds nothing, while
                // a transfer within one dimension adds its VisualPrice unweighted.
                if (Math.Abs(averagePriceData.Consumption + consumption) >= _tol)
                {
                    if (Math.Abs(averagePriceData.Consumption) < _tol)
                    {
                        averagePriceData.VisualPrice = 0.0D;
                    }

                    addVisualPrice *= consumption;
                }
                else if (x.FromDimensionId != x.ToDimensionId)
                {
                    addVisualPrice = 0.0;
                }

                averagePriceData.VisualPrice += addVisualPrice;
                averagePriceData.Consumption += consumption;
            });
        }
        /// <summary>
        /// Overload for factories keyed by (material, site, dimension): it wraps createConstraint
        /// so that each consumption entry's material and site, together with mappedDimensionId,
        /// identify the constraint.
        /// </summary>
        private static void CalculateSensitivity<T>(SolverModel model, int? mappedDimensionId, bool calculateSensitivity, SolverSolution solverSolution, Optimizer optimizer,
            Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalMaterialMaterialDatas,
            BlobValueCollection<T> materialConstraints, Func<NorrorelTypedId, int, int?, T> createConstraint, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveLowerValues,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveUpperValues, Func<T, bool>? filter = null)
                where T : BlobValue, IHasSite, IHasRestrictionSensitivity, new()
        {
            CalculateSensitivity(model, mappedDimensionId, calculateSensitivity, solverSolution, optimizer,
         globalConstraintsAsConstraint, globalMaterialMaterialDatas, materialConstraints, (MultiblendOptimizerGlobalConsumptionMaterialData globalConsumptionMaterialData) =>
         {
             return createConstraint(globalConsumptionMaterialData.MaterialTypedId, globalConsumptionMaterialData.SiteId, mappedDimensionId);
         }, fixedObjectiveLowerValues,
         fixedObjectiveUpperValues, filter);
        }
        /// <summary>
        /// Clears, then recomputes, the cost sensitivity (CostUnit/CostFrom/CostTill) and the
        /// lower/upper prices of material constraints from a solved model, one global consumption
        /// entry at a time.
        /// </summary>
        private static void CalculateSensitivity<T>(SolverModel model, int? mappedDimensionId, bool calculateSensitivity, SolverSolution solverSolution, Optimizer optimizer,
            Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalMaterialMaterialDatas,
            BlobValueCollection<T> materialConstraints, Func<MultiblendOptimizerGlobalConsumptionMaterialData, T> createConstraint, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveLowerValues,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveUpperValues, Func<T, bool>? filter = null)
                where T : BlobValue, IHasSite, IHasRestrictionSensitivity, new()
        {
            {
                // Clearing runs even when calculateSensitivity is false, so a constraint keeps no
                // sensitivity from a previous solve. The filter narrows only this clearing step;
                // the lookups below search the whole collection.
                IEnumerable<T> localMaterialConstraints = materialConstraints;
                if (filter != null)
                {
                    localMaterialConstraints = localMaterialConstraints.Where(filter);
                }
                localMaterialConstraints.ForEach(x =>
                {
                    x.CostUnit = x.CostFrom = x.CostTill = null;
                    if (x is IHasLowerUpperPrice hasLowerUpperPrice)
                    {
                        hasLowerUpperPrice.LowerPrice = hasLowerUpperPrice.UpperPrice = null;
                    }
                });

                // With sensitivity disabled or no consumption data, the constraints are left
                // cleared.
                if (calculateSensitivity && globalMaterialMaterialDatas != null)
                {
                    foreach (var globalMaterialMaterialData in globalMaterialMaterialDatas)
                    {
                        // Entries without a solver variable have no dual to read and are skipped.
                        if (globalMaterialMaterialData.SolverVariable != null)
                        {
                            // The factory builds a candidate only to get its DomainKey; an
                            // existing constraint with that key replaces it, and otherwise the new
                            // one is added to the collection.
                            var materialConstraint = createConstraint(globalMaterialMaterialData);
                            var existingConstraint = materialConstraints.GetByDomainKey(materialConstraint.DomainKey);
                            if (existingConstraint != null)
                            {
                                materialConstraint = existingConstraint;
                            }
                            else
                            {
                                materialConstraints.Add(materialConstraint);
                            }

                            // Built from existingConstraint rather than materialConstraint, so
                            // only a constraint that was already in the collection can receive
                            // LowerPrice/UpperPrice.
                            var restrictionContainer = existingConstraint as IHasLowerUpperPrice;
                            // Example: an existing IHasLowerUpperPrice constraint at site 4 with
                            // MappedToDimensionId null gets true, because null reads as 0 here.
                            // Site -1, or dimension -1, gives false.
                            var fixingContainer = restrictionContainer != null
                                && globalMaterialMaterialData.SiteId != -1
                                && globalMaterialMaterialData.MappedToDimensionId.GetValueOrDefault() != -1;


                            // fixingContainer is passed to the optimizer, so the lower/upper
                            // prices are requested only for constraints that will store them.
                            var dualValues = optimizer.GetMaterialSensitivity(model, solverSolution, globalMaterialMaterialData.SolverVariable,
                                false, 1.0, 0.0, fixingContainer);

                            var dual = dualValues.DualValue;
                            var dualFrom = dualValues.DualValueFrom;
                            var dualTill = dualValues.DualValueTill;
                            var restrictionLowerDual = dualValues.LowerPrice;
                            var restrictionUpperDual = dualValues.UpperPrice;
                            // Writes the cost dual and its range onto the constraint.
                            // SetRestrictionSensitivity may replace them with the duals of a
                            // global bounds constraint.
                            SetRestrictionSensitivity(dual, dualFrom, dualTill, model, solverSolution, globalConstraintsAsConstraint, globalMaterialMaterialData.SolverVariable, materialConstraint);

                            if (fixingContainer)
                            {
                                var fixedLowerUpperKey = new MultiblendOptimizerGlobalUsedMaterial(globalMaterialMaterialData.MaterialTypedId, globalMaterialMaterialData.SiteId);
                                // The lower price is raised to a stored fixed-objective lower
                                // value when that value is higher, or taken from it when the
                                // optimizer gave none. Example: dual 3 and fixed 5 give 5; dual 8
                                // and fixed 5 keep 8.
                                if (fixedObjectiveLowerValues != null && fixedObjectiveLowerValues.TryGetValue(fixedLowerUpperKey, out var fixedLowerValue))
                                {
                                    if (restrictionLowerDual != null)
                                    {
                                        if (fixedLowerValue > restrictionLowerDual)
                                        {
                                            restrictionLowerDual = fixedLowerValue;
                                        }
                                    }
                                    else
                                    {
                                        restrictionLowerDual = fixedLowerValue;
                                    }
                                }
                                // The upper price is symmetric: the smaller of the two values
                                // wins. Example: dual 9 and fixed 7 give 7.
                                if (fixedObjectiveUpperValues != null && fixedObjectiveUpperValues.TryGetValue(fixedLowerUpperKey, out var fixedUpperValue))
                                {
                                    if (restrictionUpperDual != null)
                                    {
                                        if (fixedUpperValue < restrictionUpperDual)
                                        {
                                            restrictionUpperDual = fixedUpperValue;
                                        }
                                    }
                                    else
                                    {
                                        restrictionUpperDual = fixedUpperValue;
                                    }
                                }
                                // restrictionContainer is the same object as materialConstraint
                                // here, since fixingContainer requires an existing constraint.
                                restrictionContainer!.LowerPrice = restrictionLowerDual;
                                restrictionContainer.UpperPrice = restrictionUpperDual;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the unit cost and its from/till range onto hasRestrictionSensitivity, reading
        /// them from the variable's global bounds constraint when one is mapped.
        /// </summary>
        private static void SetRestrictionSensitivity(double? dual, double? dualFrom, double? dualTill, SolverModel model, SolverSolution? solverSolution,
            Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, SolverVariable solverVariable, IHasRestrictionSensitivity hasRestrictionSensitivity)
        {
            // If the variable has a bounds constraint, that constraint's dual replaces the passed
            // dual. With no solution the dual becomes null.
            if (globalConstraintsAsConstraint.GetValueForKey(solverVariable) is SolverConstraint globalBoundsConstraint)
            {
                dual = solverSolution?.ConstraintDual(globalBoundsConstraint);
                // The range is read only for a non-null dual in a model without integer variables;
                // otherwise dualFrom/dualTill keep the values that were passed in.
                if (dual != null && !model.HasInteger)
                {
                    dualFrom = solverSolution!.ConstraintDualFrom(globalBoundsConstraint);
                    dualTill = solverSolution!.ConstraintDualTill(globalBoundsConstraint);
                }
            }
            hasRestrictionSensitivity.CostUnit = dual;
            hasRestrictionSensitivity.CostFrom = dualFrom;
            hasRestrictionSensitivity.CostTill = dualTill;
        }


        /// <summary>
        /// Builds one site -1 aggregate constraint per material, for mappedDimensionId, by summing
        /// the consumption and sensitivity fields of the matching constraints.
        /// </summary>
        private static void CalculateGlobalConsumption<T>(int? mappedDimensionId, int siteId,
            BlobValueCollection<T> materialConstraints, SolverStatus solverStatus, Func<NorrorelTypedId, int, int?, T> createConstraint, Action<T>? actOnConstraint = null, Func<T, bool>? filter = null)
                where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension, IHasConsumption, IHasRestrictionSensitivity, new()
        {
            IEnumerable<T> localMaterialConstraints = materialConstraints;
            // Dimension -1 takes non-transfer constraints and transfers within a single dimension.
            // Any other dimension takes transfers by their target dimension and the other
            // constraints by DimensionId.
            if (mappedDimensionId == -1)
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => x is not IHasTransfer transfer || transfer.FromDimensionId == transfer.ToDimensionId);
            }
            else
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => (x is IHasTransfer transfer ? transfer.ToDimensionId : x.DimensionId) == mappedDimensionId);
            }

            // siteId -1 sums only rows that are already site -1; any other site sums only that
            // site's rows. The result is always written to the site -1 aggregate.
            if (siteId == -1)
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => x.SiteId == -1);
            }
            else
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => x.SiteId == siteId);
            }

            if (filter != null)
            {
                localMaterialConstraints = localMaterialConstraints.Where(filter);
            }

            // ToList snapshots the matches before grouping, so adding aggregates to
            // materialConstraints inside the loop does not change the collection being enumerated.
            localMaterialConstraints.ToList().GroupBy(x => x.MaterialTypedId).ForEach(x =>
            {
                // Site -1 together with mappedDimensionId gives the aggregate's DomainKey; an
                // existing aggregate is reused and overwritten.
                var materialConstraint = createConstraint(x.Key, -1, mappedDimensionId);
                if (
                    materialConstraints.GetByDomainKey(materialConstraint.DomainKey) is T existingConstraint
                )
                {
                    materialConstraint = existingConstraint;
                }
                else
                {
                    materialConstraints.Add(materialConstraint);
                }

                // The callback runs before the sums are written, so any field it sets that is
                // summed below is overwritten.
                actOnConstraint?.Invoke(materialConstraint);

                // Null values count as 0. Example: siteId 3 with rows for material M in dimensions
                // 1 and 2, consuming 4 and null, gives an aggregate consumption of 4.
                materialConstraint.Consumption = x.Sum(y => y.Consumption.GetValueOrDefault());
                materialConstraint.DimensionId = mappedDimensionId;
                materialConstraint.CostFrom = x.Sum(y => y.CostFrom.GetValueOrDefault());
                materialConstraint.CostUnit = x.Sum(y => y.CostUnit.GetValueOrDefault());
                materialConstraint.CostTill = x.Sum(y => y.CostTill.GetValueOrDefault());
                // The cast of each group member holds because every member has the same type T as
                // the aggregate.
                if (materialConstraint is IHasLowerUpperPrice hasLowerUpperPrice)
                {
                    hasLowerUpperPrice.LowerPrice = x.Sum(y => ((IHasLowerUpperPrice)y).UpperPrice.GetValueOrDefault());
                    hasLowerUpperPrice.UpperPrice = x.Sum(y => ((IHasLowerUpperPrice)y).UpperPrice.GetValueOrDefault());
                }
            });
        }
        /// <summary>
        /// Sets VisualSumMinima/VisualSumMaxima on a site -1 aggregate for each material, summed
        /// over all per-site constraints in the dimension.
        /// </summary>
        private static void CalculateGlobalSiteVisualSumExtrema<T>(int? mappedDimensionId,
            BlobValueCollection<T> materialConstraints, Func<NorrorelTypedId, int, int?, T> createConstraint)
                where T : BlobValue, IHasSiteId, IHasDimension, IHasMaterialTypedId, IHasVisualSumExtrema, new()
        {
            // Site -1 rows are left out, so an aggregate never adds its own earlier totals.
            var localMaterialConstraints = materialConstraints.Where(x => x.SiteId != -1);
            if (mappedDimensionId == -1)
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => x is not IHasTransfer transfer || transfer.FromDimensionId == transfer.ToDimensionId);
            }
            else
            {
                localMaterialConstraints = localMaterialConstraints.Where(x => (x is IHasTransfer transfer ? transfer.ToDimensionId : x.DimensionId) == mappedDimensionId);
            }

            // GroupBy reads the whole filtered source before it yields the first group, so adding
            // aggregates in the loop body does not disturb the enumeration.
            foreach (var constraintsByMaterial in localMaterialConstraints.GroupBy(x => x.MaterialTypedId))
            {
                var materialConstraint = createConstraint(constraintsByMaterial.Key, -1, mappedDimensionId);
                if (
                    materialConstraints.GetByDomainKey(materialConstraint.DomainKey) is T existingConstraint
                )
                {
                    materialConstraint = existingConstraint;
                }
                else
                {
                    materialConstraints.Add(materialConstraint);
                }

                // Null extrema count as 0. Example: minima 2 and 5 at two sites give 7.
                materialConstraint.VisualSumMinima = constraintsByMaterial.Sum(x => x.VisualSumMinima.GetValueOrDefault());
                materialConstraint.VisualSumMaxima = constraintsByMaterial.Sum(x => x.VisualSumMaxima.GetValueOrDefault());

            }
        }
    }
}
