/*
 * Marks production orders with a reason for change for the audit trail, driven by the change flags
 * recorded in the shared state and by application settings. ApplyReasonForChange walks the orders
 * reported as changed, decides per order whether to clear the reason, copy the shared reason or
 * leave it alone, and then drops the handled change entry. SetReasonForChange writes the reason to
 * an order and, for all-levels optimization orders, to the orders included in its material tree.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.Helpers;

public static class ProductionOrderProjectAuditTrailHelper
{
    /// <summary>
    /// Ids without an entry in ChangesByProductionOrderId are skipped entirely, so only orders with
    /// recorded change flags are considered.
    /// </summary>
    public static void ApplyReasonForChange(
        INorrorelContext context,
        ProductionOrderProjectSharedState sharedState,
        List<int> productionOrderIdsWithChanges)
    {
        var settings = new ApplicationSettings(context);

        foreach (var productionOrderId in productionOrderIdsWithChanges.Where(productionOrderId => sharedState.ChangeManagement.ChangesByProductionOrderId.ContainsKey(productionOrderId)))
        {
            var source = sharedState.ProductionOrdersById[productionOrderId];

            // When the setting excludes extra materials and only extra materials changed, the
            // reason is cleared rather than set; a missing or false flag falls through to the
            // constraint checks.
            if (
                settings.ProductionOrderAuditTrailExcludeExtraMaterials &&
                sharedState.OnlyExtraMaterialsChangedByProductionOrderId.GetValueForKey(productionOrderId) == true)
            {
                SetReasonForChange(source, sharedState, null);
                continue;
            }

            // Material constraints count as changed if any of the constraint, value or linked
            // change type flags is dirty.
            var materialConstraintsApply =
                settings.ProductionOrderAuditTrailMaterialConstraints &&
                (
                    sharedState.ChangeManagement.ChangesByProductionOrderId[productionOrderId].IsDirty(ProductionOrderChanges.MaterialConstraints) ||
                    sharedState.ChangeManagement.ChangesByProductionOrderId[productionOrderId].IsDirty(ProductionOrderChanges.MaterialValue) ||
                    sharedState.ChangeManagement.ChangesByProductionOrderId[productionOrderId].IsDirty(ProductionOrderChanges.MaterialLinkedChangeType)
                );

            var nutrientConstraintsApply =
                settings.ProductionOrderAuditTrailNutrientConstraints &&
                sharedState.ChangeManagement.ChangesByProductionOrderId[productionOrderId].IsDirty(ProductionOrderChanges.NutrientConstraints);

            // If neither constraint check applies, the order's existing reason is left untouched.
            if (materialConstraintsApply || nutrientConstraintsApply)
            {
                SetReasonForChange(source, sharedState, sharedState.ReasonForChange.ReasonForChange);
            }

            // Removing the entry means a later call no longer picks this order up, since the
            // filter above requires the key.
            sharedState.ChangeManagement.ChangesByProductionOrderId.Remove(productionOrderId, out _);
        }
    }

    public static void SetReasonForChange(ProductionOrder productionOrder, IProcisionSharedState sharedState, string? reasonForChange)
    {
        productionOrder.ReasonForChange = reasonForChange;
        // For all-levels optimization orders the same reason is pushed to every included order
        // found from the material tree keyed by this order's id.
        if (productionOrder.DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name)
        {
            ProductionOrderMaterialTreeHelper.GetIncludedProductionOrders(
                    sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[productionOrder.Id],
                    productionOrder, sharedState
                ).ForEach(
                    x => x.ReasonForChange = reasonForChange
                );
        }
    }
}
