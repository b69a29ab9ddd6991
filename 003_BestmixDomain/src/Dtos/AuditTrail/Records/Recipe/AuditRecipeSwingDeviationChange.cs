/*
 * Holds one audited swing-deviation change for an entity named by id and type name, with optional
 * dimension, old and new values, and old and new deviation types.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
    public class AuditRecipeSwingDeviationChange
    {
        public int EntityId { get; set; }
        public string EntityTypeName { get; set; }
        public int? DimensionId { get; set; }
        public string FieldName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string OldSwingDeviationTypeName { get; set; }
        public string NewSwingDeviationTypeName { get; set; }
    }
}
