using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the general-information fields of a recipe whose changes the audit trail records. They
    /// are static NorrorelEnum members, and each carries an English default display text and can
    /// hold a translate token. The fields cover identity (code and descriptions), placement
    /// (folder, site and article), classification (template, animal type and status), lineage and
    /// ordering (copied from and sequence), report text, and versioning (default version and
    /// version information).
    /// </summary>
    public class AuditRecipeGeneralInformationChangeField : NorrorelEnum, IHasTranslateToken
    {
        #region Translation

        /// <summary>
        /// The token is set per instance, while each field's default text is fixed by its
        /// attribute.
        /// </summary>
        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Nothing in this class assigns these fields, so any instance they hold is assigned
        /// outside it.
        /// </summary>
        [DefaultTranslation("Code")]
        public static AuditRecipeGeneralInformationChangeField Code;
        [DefaultTranslation("Description")]
        public static AuditRecipeGeneralInformationChangeField Description;
        [DefaultTranslation("Extended description")]
        public static AuditRecipeGeneralInformationChangeField ExtendedDescription;
        [DefaultTranslation("Folder")]
        public static AuditRecipeGeneralInformationChangeField Folder;
        [DefaultTranslation("Article")]
        public static AuditRecipeGeneralInformationChangeField Article;
        [DefaultTranslation("Site")]
        public static AuditRecipeGeneralInformationChangeField Site;
        /// <summary>
        /// Here the member name and the display text differ: PushPullFramework is shown as "Push /
        /// Pull framework".
        /// </summary>
        [DefaultTranslation("Push / Pull framework")]
        public static AuditRecipeGeneralInformationChangeField PushPullFramework;
        [DefaultTranslation("Template")]
        public static AuditRecipeGeneralInformationChangeField Template;
        [DefaultTranslation("Animal type")]
        public static AuditRecipeGeneralInformationChangeField AnimalType;
        [DefaultTranslation("Status")]
        public static AuditRecipeGeneralInformationChangeField Status;
        [DefaultTranslation("Copied from")]
        public static AuditRecipeGeneralInformationChangeField CopiedFrom;
        [DefaultTranslation("Sequence")]
        public static AuditRecipeGeneralInformationChangeField Sequence;
        [DefaultTranslation("Customer info for report")]
        public static AuditRecipeGeneralInformationChangeField CustomerInfoForReport;
        [DefaultTranslation("Default version")]
        public static AuditRecipeGeneralInformationChangeField DefaultVersion;
        [DefaultTranslation("Version information")]
        public static AuditRecipeGeneralInformationChangeField VersionInformation;
        #endregion
    }
}
