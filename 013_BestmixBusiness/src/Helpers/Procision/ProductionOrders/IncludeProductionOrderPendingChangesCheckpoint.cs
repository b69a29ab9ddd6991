/*
 * Snapshots one included production order's material, consolidated material, lot and nutrient
 * constraints and its basal quantities, and can later put them back. The constructor takes the
 * snapshot. Restore reads the tracker's dirty flags and the current basal values to choose which
 * parts to revert. Lot constraints go back only on the included order itself. Material, nutrient
 * and basal values are written to every order in the same-product sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Trackers.Procision;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public sealed class IncludeProductionOrderPendingChangesCheckpoint
    {
        private readonly ProductionOrder _includeProductionOrder;
        /// <summary>
        /// Stored as given and enumerated only when Restore reaches its loop, so the orders it
        /// yields are decided at that point.
        /// </summary>
        private readonly IEnumerable<ProductionOrder> _includesWithSameProduct;
        private readonly ProductionOrderTracker _changesTracker;
        private readonly Domain.Blobs.MaterialConstraintCollection _materialConstraintsBackup;
        private readonly Domain.Blobs.ConsolidatedMaterialConstraintCollection _consolidatedMaterialConstraintsBackup;
        private readonly Domain.Blobs.MaterialConstraintCollection _lotConstraintsBackup;
        private readonly Domain.Blobs.NutrientConstraintCollection _nutrientConstraintsBackup;
        /// <summary>
        /// Nullable doubles are value types, so these copies are independent of later edits without
        /// cloning.
        /// </summary>
        private readonly double? _basalQuantityBackup;
        private readonly double? _visualBasalQuantityBackup;

        public IncludeProductionOrderPendingChangesCheckpoint(
            ProductionOrder includeProductionOrder,
            IEnumerable<ProductionOrder> includesWithSameProduct,
            ProductionOrderTracker changesTracker)
        {
            _includeProductionOrder = includeProductionOrder;
            _includesWithSameProduct = includesWithSameProduct;
            _changesTracker = changesTracker;
            // The constraint backups are taken through NorrorelCloner.Clone rather than by keeping
            // a reference to the order's own collections, which Restore later clears.
            _materialConstraintsBackup = NorrorelCloner.Clone(_includeProductionOrder.ProductionOrderMaterialConstraints);
            _consolidatedMaterialConstraintsBackup = NorrorelCloner.Clone(_includeProductionOrder.ProductionOrderConsolidatedMaterialConstraints);
            _lotConstraintsBackup = NorrorelCloner.Clone(_includeProductionOrder.ProductionOrderLotConstraints);
            _nutrientConstraintsBackup = NorrorelCloner.Clone(_includeProductionOrder.ProductionOrderNutrientConstraints);
            _basalQuantityBackup = _includeProductionOrder.BasalQuantity;
            _visualBasalQuantityBackup = includeProductionOrder.VisualBasalQuantity;
        }

        /// <summary>
        /// Safe to call with no pending changes: every flag is false and nothing is touched.
        /// </summary>
        public void Restore()
        {
            var hasMaterialConstraintChanges = _changesTracker.IsDirty(Domain.Enums.ProductionOrderChanges.MaterialConstraint);
            var hasLotConstraintChanges = _changesTracker.IsDirty(Domain.Enums.ProductionOrderChanges.LotConstraint);
            var hasNutrientConstraintChanges = _changesTracker.IsDirty(Domain.Enums.ProductionOrderChanges.NutrientConstraint);
            // Basal changes are found by comparing values rather than asking the tracker. A null
            // on either side counts as different, so backup null and current 5.0 gives true.
            var hasBasalQuantityChanges = _includeProductionOrder.BasalQuantity != _basalQuantityBackup ||
                                          _includeProductionOrder.VisualBasalQuantity != _visualBasalQuantityBackup;

            // Runs before the early return, so a lot-only change is still reverted even though the
            // loop is skipped.
            if (hasLotConstraintChanges)
            {
                RestoreLotConstraints();
            }

            // Lot constraints alone never need the same-product loop, since they are restored only
            // on the included order.
            if (!hasMaterialConstraintChanges && !hasNutrientConstraintChanges && !hasBasalQuantityChanges)
            {
                return;
            }

            // Each order receives the snapshot taken from the included order, not its own earlier
            // state.
            foreach (var productionOrder in _includesWithSameProduct)
            {
                if (hasMaterialConstraintChanges)
                {
                    RestoreMaterialConstraints(productionOrder);
                }

                if (hasNutrientConstraintChanges)
                {
                    RestoreNutrientConstraints(productionOrder);
                }

                if (hasBasalQuantityChanges)
                {
                    RestoreBasalQuantities(productionOrder);
                }
            }
        }

        /// <summary>
        /// Consolidated constraints share the MaterialConstraint dirty flag, so both collections
        /// are reset together. Clearing first keeps the backup from being appended to the edited
        /// entries.
        /// </summary>
        private void RestoreMaterialConstraints(ProductionOrder productionOrder)
        {
            productionOrder.ProductionOrderMaterialConstraints.Clear();
            productionOrder.ProductionOrderMaterialConstraints.AddRange(_materialConstraintsBackup);
            productionOrder.ProductionOrderConsolidatedMaterialConstraints.Clear();
            productionOrder.ProductionOrderConsolidatedMaterialConstraints.AddRange(_consolidatedMaterialConstraintsBackup);
        }

        /// <summary>
        /// Targets the included order only, whatever the same-product sequence contains.
        /// </summary>
        private void RestoreLotConstraints()
        {
            _includeProductionOrder.ProductionOrderLotConstraints.Clear();
            _includeProductionOrder.ProductionOrderLotConstraints.AddRange(_lotConstraintsBackup);
        }

        private void RestoreNutrientConstraints(ProductionOrder productionOrder)
        {
            productionOrder.ProductionOrderNutrientConstraints.Clear();
            productionOrder.ProductionOrderNutrientConstraints.AddRange(_nutrientConstraintsBackup);
        }

        /// <summary>
        /// Both basal values are reset together, even if only one of them differed.
        /// </summary>
        private void RestoreBasalQuantities(ProductionOrder productionOrder)
        {
            productionOrder.BasalQuantity = _basalQuantityBackup;
            productionOrder.VisualBasalQuantity = _visualBasalQuantityBackup;
        }
    }
}
