/*
 * Prepares production orders, and the orders they include, for optimization by turning production
 * rules, lot data and tolerances into limits on material constraints. Static helpers pick out lot
 * ids that rules mark for consecutive or exhaustive use. The lot-restriction pass first stores its
 * inputs in instance fields and only then walks the order tree, so the fields must be set before
 * the recursive walk runs. That walk caps lot maximums and minimums and switches off lots that
 * fail bin, date or status checks, changing constraints in place. A snapshot and restore pair puts
 * Use, Maximum and Minimum back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;

// ReSharper disable UseNullPropagation

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public partial class ProductionOrdersOptimizer
    {
        #region production order rules
        /// <summary>
        /// Returns ids of lots that a UseLotsConsecutively rule selects and that at least three
        /// orders or included orders use; otherwise returns an empty set.
        /// </summary>
        private static HashSet<int> DetermineConsecutiveLots(
            List<ProductionOrderCanOptimize> productionOrdersCanOptimize,
            List<ProductionRule> productionRules,
            List<Lot> allLots)
        {
            var consecutiveLots = new HashSet<int>();

            //if there are more than 2 production orders to optimize
            if (productionRules != null && productionOrdersCanOptimize.Count >= 3)
            {
                // Only consecutive-use rules count here; every other rule subtype is ignored.
                var rules = productionRules.Where(x => x.DomainSubTypeName == BestmixProductionRuleSubType.UseLotsConsecutively.Name).ToList();

                // Joining the rule list to itself on Id pairs each rule with itself. This yields,
                // per rule, the set of template ids from its definitions and the set of status ids
                // from its sub-definitions.
                var filter = rules.Join(rules, x => x.Id, x => x.Id, (x, y) => ((x.RuleDefinitions.Select(z => z.EntityId).ToHashSet(), y.RuleSubDefinitions.Select(z => z.EntityId).ToHashSet()))).ToList();

                // A lot matches when a single rule holds both its template and its status. A null
                // status is compared as 0.
                consecutiveLots = allLots.Where(x => filter.Any(y => y.Item1.Contains(x.TemplateId) && y.Item2.Contains(x.StatusId.GetValueOrDefault()))).Select(x => x.Id).ToHashSet();

                // Each order and its included orders count once per lot constraint id with Use
                // set, because of the per-order Distinct. A lot is kept only if it matched a rule
                // and three or more such entries share its id. For example, a lot used by two
                // orders stays out, and one used by three is kept.
                consecutiveLots = !consecutiveLots.Any() ? new HashSet<int>() : productionOrdersCanOptimize.SelectMany(po => po.Includes.OfType<ProductionOrderCanOptimize>().Append(po).SelectMany(y => y.ProductionOrder.ProductionOrderLotConstraints.Where(x => x.Use).Select(x => x.Id).Distinct(), (a, lotId) => (a, lotId))).GroupBy(x => x.lotId).Where(x => consecutiveLots.Contains(x.Key) && x.Count() >= 3).Select(x => x.Key).ToHashSet();
            }

            return consecutiveLots;
        }
        /// <summary>
        /// Unlike the consecutive case, this has no minimum order count and no usage check. Every
        /// lot matching a UseLotsExhaustively rule by template and status (null status as 0) is
        /// returned.
        /// </summary>
        private static HashSet<int> DetermineExhaustiveLots(
            List<ProductionRule> productionRules,
            List<Lot> allLots)
        {
            var exhaustiveLots = new HashSet<int>();

            if (productionRules != null)
            {
                var rules = productionRules.Where(x => x.DomainSubTypeName == BestmixProductionRuleSubType.UseLotsExhaustively.Name).ToList();

                var filter = rules.Join(rules, x => x.Id, x => x.Id, (x, y) => ((x.RuleDefinitions.Select(z => z.EntityId).ToHashSet(), y.RuleSubDefinitions.Select(z => z.EntityId).ToHashSet()))).ToList();

                exhaustiveLots = allLots.Where(x => filter.Any(y => y.Item1.Contains(x.TemplateId) && y.Item2.Contains(x.StatusId.GetValueOrDefault()))).Select(x => x.Id).ToHashSet();
            }

            return exhaustiveLots;
        }
        #endregion

        /// <summary>
        /// Entry point for lot limits on one top-level order. Each call overwrites the shared
        /// fields below, which the recursive walk then reads.
        /// </summary>
        private void SetLotQuantityAndUseRestrictions(
            ProductionOrderCanOptimize productionOrderCanOptimize,
            Dictionary<int, Lot> allLotsById,
            List<Lot> lots,
            Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper,
            HashSet<int?> allowedStatuses,
            double toleranceOnTotal,
            Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic,
            Dictionary<int, StorageBin> storageBinsById)
        {
            this.productionOrderCanOptimize = productionOrderCanOptimize;
            this.lots = lots;
            this.lotIdToLinkedMaterialTypedIdMapper = lotIdToLinkedMaterialTypedIdMapper;
            this.allLotsById = allLotsById;
            this.productionOrderLotConstraintsDic = productionOrderLotConstraintsDic;
            this.allowedStatuses = allowedStatuses;
            this.storageBinsById = storageBinsById;


            // Upper bound on the batch weight, e.g. 1000 * (1 + 0.05) * 0.9 = 945. It is null when
            // TotalWeight is null, which then makes the scaled minimums in the walk null as well.
            maxTotalWeight = this.productionOrderCanOptimize.TotalWeight * (1 + toleranceOnTotal) * this.productionOrderCanOptimize.OptimizationEvaporationFactor;

            // The walk starts at the top-level order; nested orders are reached through its
            // production-order constraints.
            SetLotQuantityAndUseRestrictionsRecursive(this.productionOrderCanOptimize);
        }

        /// <summary>
        /// Top-level order of the current run. Nested orders are resolved through it, and its
        /// production date drives the lot date checks.
        /// </summary>
        private ProductionOrderCanOptimize productionOrderCanOptimize;

        private List<Bestmix.Domain.DomainObjects.Procision.Lot> lots;

        private Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper;

        private Dictionary<int, Bestmix.Domain.DomainObjects.Procision.Lot> allLotsById;

        /// <summary>
        /// Set once per run from the top-level order; used both as a cap input and to scale
        /// negative minimums.
        /// </summary>
        private double? maxTotalWeight;

        private Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic;

        private HashSet<int?> allowedStatuses;

        private Dictionary<int, Bestmix.Domain.DomainObjects.StorageBin> storageBinsById;

        /// <summary>
        /// First collects, from the current order's material constraints, which lots are barred and
        /// which lots take a negative minimum. It then tightens every used lot constraint and
        /// recurses into nested production orders.
        /// </summary>
        private void SetLotQuantityAndUseRestrictionsRecursive(ProductionOrderCanOptimize productionOrderCanOptimizeCurrent)
        {
            HashSet<int> lotIdsWithMaxOnMaterialZero = new HashSet<int>();
            Dictionary<int, double> lotIdsWithNegativeMinOnMaterial = new Dictionary<int, double>();
            productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints()
                .ForEach(delegate(MaterialConstraint x)
                {
                    double? maximum = x.Maximum;
                    // A material whose maximum is zero within 1e-6, or which is switched off, bars
                    // all lots linked to that material.
                    if ((maximum.HasValue && System.Math.Abs(maximum.Value) <= 1E-06) || !x.Use)
                    {
                        lotIdsWithMaxOnMaterialZero.AddRange(lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).Select((Bestmix.Domain.DomainObjects.Procision.Lot y) => y.Id));
                    }
                    double? minimum = x.Minimum;
                    double? lowerLimit = x.LowerLimit;
                    if ((minimum.HasValue && minimum.Value < 0.0) || (lowerLimit.HasValue && lowerLimit.Value < 0.0))
                    {
                        lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).ForEach(delegate(Bestmix.Domain.DomainObjects.Procision.Lot y)
                        {
                            // Takes the lower of Minimum and LowerLimit, with null read as 0. For
                            // example, Minimum -0.02 and no LowerLimit gives -0.02. If several
                            // constraints hit the same lot, the last one wins.
                            lotIdsWithNegativeMinOnMaterial[y.Id] = System.Math.Min(x.Minimum.GetValueOrDefault(), x.LowerLimit.GetValueOrDefault());
                        });
                    }
                });
            foreach (MaterialConstraint item in productionOrderCanOptimizeCurrent.MaterialConstraints.Where((MaterialConstraint x) => x.Use))
            {
                if (item.IsProductionOrder)
                {
                    // The nested order is looked up through the top-level order, not the current
                    // one, and then walked with the same shared fields.
                    ProductionOrderCanOptimize po = (ProductionOrderCanOptimize)(object)productionOrderCanOptimize.GetSelfOrInclude(item.MaterialTypedId);
                    SetLotQuantityAndUseRestrictionsRecursive(po);
                    continue;
                }
                Bestmix.Domain.DomainObjects.Procision.Lot value = allLotsById.GetValueForKey(item.Id);
                // Constraints whose id is not a known lot id are left unchanged.
                if (value == null)
                {
                    continue;
                }
                item.ConstraintTypeName = ((NorrorelEnum)BestmixFormulaMaterialConstraintType.Absolute).Name;
                // A barred lot gets capacity 0; otherwise the available quantity is worked out
                // from the lot stock, the weight bound and any per-lot constraint.
                double num = (lotIdsWithMaxOnMaterialZero.Contains(value.Id) ? 0.0 : ProductionOrdersOptimizer.AvailableQuantity(value.AvailableQuantity, maxTotalWeight, productionOrderLotConstraintsDic.GetValueForKey(value.Id)));
                double? maximum = item.Maximum;
                // The maximum can only go down. With Maximum 500 and capacity 300 it becomes 300,
                // while Maximum 200 stays as it is.
                if (!maximum.HasValue || num < maximum.GetValueOrDefault())
                {
                    item.Maximum = num;
                }
                if (lotIdsWithNegativeMinOnMaterial.TryGetValue(value.Id, out var value2))
                {
                    // The fraction is turned into an absolute weight, e.g. 945 * -0.02 = -18.9. It
                    // replaces the minimum only when no minimum is set or the new value is lower.
                    double? minimum = maxTotalWeight * value2;
                    if (!item.Minimum.HasValue || minimum < item.Minimum)
                    {
                        item.Minimum = minimum;
                    }
                }
                // The &= means this step can switch a lot off but never switch it back on.
                item.Use &= ProductionOrdersOptimizer.SetLotUse(productionOrderCanOptimize, productionOrderCanOptimizeCurrent, item, allowedStatuses, value, storageBinsById);
            }
        }

        /// <summary>
        /// Decides whether a lot may be used. A lot in a known storage bin is judged only by that
        /// bin's start outlet; every other lot is judged by the top-level order's production date
        /// and by status.
        /// </summary>
        private static bool SetLotUse(
            ProductionOrderCanOptimize mainProductionOrderCanOptimize,
            ProductionOrderCanOptimize productionOrderCanOptimize,
            MaterialConstraint materialConstraint,
            HashSet<int?> allowedStatuses,
            Lot lot,
            Dictionary<int, StorageBin> storageBinsById)
        {
            // A maximum of zero within 1e-6 rules the lot out before any other check runs.
            var use = materialConstraint.Maximum is null || Math.Abs(materialConstraint.Maximum.Value) > 1e-6;

            if (use)
            {
                var important = true;
                if (storageBinsById is not null)
                {
                    if (lot.StorageBinId.HasValue)
                    {
                        var lotStorageBin = storageBinsById.GetValueForKey(lot.StorageBinId.Value);
                        if (lotStorageBin != null)
                        {
                            // Clearing important skips the date and status checks for lots whose
                            // bin is found.
                            use = (lotStorageBin.StartOutlet > _tol);
                            important = false;
                        }
                    }
                }

                if (important)
                {
                    // Without a production date no date check applies. A lot fails if production
                    // comes before it is available, before its intake, or after its shelf-life
                    // date.
                    if (mainProductionOrderCanOptimize.ProductionOrder.ProductionDate != null)
                    {
                        if (lot.Available != null && mainProductionOrderCanOptimize.ProductionOrder.ProductionDate.Value < lot.Available.Value)
                        {
                            use = false;
                        }
                        else if (lot.IntakeDate != null && mainProductionOrderCanOptimize.ProductionOrder.ProductionDate.Value < lot.IntakeDate.Value)
                        {
                            use = false;
                        }
                        else if (lot.ShelflifeDate != null && mainProductionOrderCanOptimize.ProductionOrder.ProductionDate.Value > lot.ShelflifeDate.Value)
                        {
                            use = false;
                        }
                    }

                    if (use)
                    {
                        // An empty status set allows every status. Otherwise the lot's status,
                        // including null, must be in the set.
                        use = allowedStatuses.Any() ? allowedStatuses.Contains(lot.StatusId) : true;
                    }
                }
            }
            return use;
        }

        private static List<(MaterialConstraint materialConstraint, bool Use, double? Maximum, double? Minimum)> BackupUseAndConstraints(
            List<ProductionOrderCanOptimize> productionOrdersCanOptimize)
        {
            // Covers each order's included orders and the order itself, recording Use, Maximum and
            // Minimum per constraint. A constraint reached through several orders is recorded more
            // than once, with the same values. ConstraintTypeName is not part of the snapshot.
            return productionOrdersCanOptimize.SelectMany(x => x.Includes.Append(x)).SelectMany(x => x.MaterialConstraints).Select(materialConstraint => (materialConstraint, materialConstraint.Use, materialConstraint.Maximum, materialConstraint.Minimum)).ToList();
        }
        /// <summary>
        /// Writes the saved values back in list order, undoing the in-place changes the lot pass
        /// makes to these three properties.
        /// </summary>
        private static void RestoreUseAndConstraints(List<(MaterialConstraint materialConstraint, bool Use, double? Maximum, double? Minimum)> backupUseAndLimits)
        {
            foreach (var (materialConstraint, use, maximum, minimum) in backupUseAndLimits)
            {
                materialConstraint.Use = use;
                materialConstraint.Maximum = maximum;
                materialConstraint.Minimum = minimum;
            }
        }

        #region Material constraints
        private void CreateInternalMaterialConstraintsFromMaterialConstraints(
            ApplicationSettings applicationSettings,
            SubOptimal subOptimal,
            double toleranceOnTotal,
            ProductionOrderCanOptimize productionOrderCanOptimize,
            List<Lot> lots,
            Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper,
            Dictionary<int, Nutrient> nutrientsById,
            ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeResult)
        {
            var procisionReferenceNutrientId = applicationSettings.ProcisionReferenceNutrientId;
            var reportUnavailableMaterials = applicationSettings.ProcisionReportUnavailableMaterials;
            // A missing reference nutrient id is looked up as 0. If no nutrient matches, dry
            // matter is not recalculated.
            var recalculateDryMatter = nutrientsById.GetValueForKey(procisionReferenceNutrientId.GetValueOrDefault())?.RecalculateDryMatter ?? false;
            var referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

            // Lower bound on the batch weight, e.g. 1000 * (1 - 0.05) * 0.9 = 855. It uses the
            // product's evaporation factor, while the upper bound uses the order's optimization
            // factor. A null TotalWeight throws here.
            var minTotalWeight = productionOrderCanOptimize.TotalWeight!.Value * (1 - toleranceOnTotal) * productionOrderCanOptimize.Product.EvaporationFactor;

            void CreateInternalMaterialConstraintsFromMaterialConstraintsRecursive(ProductionOrderCanOptimize productionOrderCanOptimizeCurrent)
            {
                // The settings read above are passed unchanged to every level. The last argument
                // is true only for the top-level order.
                CreateInternalMaterialConstraintsFromMaterialConstraints(
                    productionOrderCanOptimizeCurrent,
                    lots,
                    lotIdToLinkedMaterialTypedIdMapper,
                    productionOrdersOptimizerOptimizeResult,
                    subOptimal,
                    procisionReferenceNutrientId,
                    reportUnavailableMaterials,
                    recalculateDryMatter,
                    referenceExternalConstraintId,
                    minTotalWeight,
                    productionOrderCanOptimizeCurrent == productionOrderCanOptimize);

                // The sequence was fixed when the loop began, so reassigning the variable below
                // changes only which order the next call receives.
                foreach (var productionOrder in productionOrderCanOptimizeCurrent.MaterialConstraints.Where(x => x.Use && x.IsProductionOrder))
                {
                    // As in the lot pass, nested orders are resolved through the top-level order.
                    productionOrderCanOptimizeCurrent = (ProductionOrderCanOptimize)productionOrderCanOptimize.GetSelfOrInclude(productionOrder.MaterialTypedId)!;
                    CreateInternalMaterialConstraintsFromMaterialConstraintsRecursive(productionOrderCanOptimizeCurrent);
                }
            }

            CreateInternalMaterialConstraintsFromMaterialConstraintsRecursive(productionOrderCanOptimize);
        }
        #endregion
    }
}
