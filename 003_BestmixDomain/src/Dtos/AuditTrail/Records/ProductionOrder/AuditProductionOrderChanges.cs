/*
 * Groups a production order's audited constraint edits into material, lot and nutrient lists and
 * reports whether any edits were recorded.
 */
using Norrorel.Framework.Extensions;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder
{
    public class AuditProductionOrderChanges : IAuditChanges
    {
        public List<AuditProductionOrderMaterialConstraintChange> MaterialConstraintChanges { get; set; } = new List<AuditProductionOrderMaterialConstraintChange>();

        public List<AuditProductionOrderLotConstraintChange> LotConstraintChanges { get; set; } = new List<AuditProductionOrderLotConstraintChange>();

        public List<AuditProductionOrderNutrientConstraintChange> NutrientConstraintChanges { get; set; } = new List<AuditProductionOrderNutrientConstraintChange>();

        public bool IsEmpty()
        {
            // The local is true when any list has entries. For example, one lot change with two
            // empty lists gives true here, so IsEmpty returns false.
            var isEmpty = !MaterialConstraintChanges.IsNullOrEmpty()
                || !LotConstraintChanges.IsNullOrEmpty()
                || !NutrientConstraintChanges.IsNullOrEmpty();

            return !isEmpty;
        }

    }
}
