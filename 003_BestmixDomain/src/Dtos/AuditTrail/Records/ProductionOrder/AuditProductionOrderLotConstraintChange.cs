/*
 * Holds one audited lot constraint edit: the lot id, the edited field, the old and new values as
 * strings, and the constraint type name.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder
{
    public class AuditProductionOrderLotConstraintChange
    {
        public int LotId { get; set; }
        public string FieldName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string ConstraintTypeName { get; set; }
    }
}
