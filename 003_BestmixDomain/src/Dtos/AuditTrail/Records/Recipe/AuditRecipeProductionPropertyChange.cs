/*
 * Holds one audited change to a production property field for one site, with old and new values as
 * strings.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
    public class AuditRecipeProductionPropertyChange
    {
        public int SiteId { get; set; }
        public string FieldName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
