/*
 * Holds one audited material constraint edit: the material id and type name, the edited field, the
 * action name, the old and new values as strings, and the constraint type name.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder
{
    public class AuditProductionOrderMaterialConstraintChange
    {
        public int MaterialId { get; set; }
        public string MaterialTypeName { get; set; }
        public string FieldName { get; set; }
        public string ActionName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string ConstraintTypeName { get; set; }
    }
}
