/*
 * Plain holder for a recipe's general information, filled field by field by
 * AuditEventRecipeSaved.GetGeneralInformation. It has no CopiedFromOn, so the copy date is not
 * carried here.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Recipe
{
    public class AuditRecipeGeneralInformation
    {
        public string Code { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public int? FolderId { get; set; }
        public int? ArticleId { get; set; }
        public int? SiteId { get; set; }
        public int? PushPullFrameworkId { get; set; }
        public int? TemplateId { get; set; }
        public int? AnimalTypeId { get; set; }
        public int? StatusId { get; set; }
        /// <summary>
        /// Taken from the Other group of the saved event rather than from its general-information
        /// group.
        /// </summary>
        public int? CopiedFromId { get; set; }
        public int? Sequence { get; set; }
        public int? ReportCustomerId { get; set; }
        public bool? ActiveVersion { get; set; }
        public string VersionInformationJson { get; set; }
    }
}
