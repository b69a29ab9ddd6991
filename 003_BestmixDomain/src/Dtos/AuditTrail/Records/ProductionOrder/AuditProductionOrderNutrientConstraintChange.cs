/*
 * Holds one audited nutrient constraint edit: the nutrient id, the edited field, the constraint
 * type name, and the old and new values as strings.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder
{
    public class AuditProductionOrderNutrientConstraintChange
    {
        public int NutrientId { get; set; }
        public string FieldName { get; set; }
        public string ConstraintTypeName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
