using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the recipe ingredient-list settings whose changes the audit trail records. They are
    /// static NorrorelEnum members grouped into labeling, optimization and inclusion rate regions,
    /// and each has an English default display text and a settable translate token.
    /// </summary>
    public class AuditRecipeListIngredientsSettingsChangeField : NorrorelEnum, IHasTranslateToken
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

        #region Labeling
        /// <summary>
        /// The display text drops the rest of the member name, so LabelingDeclareAsName is shown as
        /// "Declare as".
        /// </summary>
        [DefaultTranslation("Declare as")]
        public static AuditRecipeListIngredientsSettingsChangeField LabelingDeclareAsName;

        [DefaultTranslation("Split category")]
        public static AuditRecipeListIngredientsSettingsChangeField SplitCategory;
        #endregion

        #region Optimization
        [DefaultTranslation("Use for optimization")]
        public static AuditRecipeListIngredientsSettingsChangeField UseForOptimization;

        /// <summary>
        /// The {0} placeholder in this composite-format text needs a priority number, so formatting
        /// it with 2 gives "Priority 2, Min diff % (abs)".
        /// </summary>
        [DefaultTranslation("Priority {0}, Min diff % (abs)")]
        public static AuditRecipeListIngredientsSettingsChangeField MinimumDifferencePerc;

        /// <summary>
        /// This text uses the same placeholder as the one above, so formatting it with 3 gives
        /// "Priority 3".
        /// </summary>
        [DefaultTranslation("Priority {0}")]
        public static AuditRecipeListIngredientsSettingsChangeField Priority;

        [DefaultTranslation("Print value")]
        public static AuditRecipeListIngredientsSettingsChangeField PrintValue;

        [DefaultTranslation("Remove")]
        public static AuditRecipeListIngredientsSettingsChangeField Remove; 
        #endregion

        #region Inclusion rate
        /// <summary>
        /// The plain minimum and maximum come first. They are followed by two non-water variants,
        /// rehydrated and plain value, and each variant has its own minimum and maximum.
        /// </summary>
        [DefaultTranslation("Minimum")]
        public static AuditRecipeListIngredientsSettingsChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditRecipeListIngredientsSettingsChangeField Maximum;
        [DefaultTranslation("Non-water rehydrated, Minimum")]
        public static AuditRecipeListIngredientsSettingsChangeField NonWaterRehydratedMinimum;
        [DefaultTranslation("Non-water rehydrated, Maximum")]
        public static AuditRecipeListIngredientsSettingsChangeField NonWaterRehydratedMaximum;
        [DefaultTranslation("Non-water value, Minimum")]
        public static AuditRecipeListIngredientsSettingsChangeField NonWaterMinimum;
        [DefaultTranslation("Non-water value, Maximum")]
        public static AuditRecipeListIngredientsSettingsChangeField NonWaterMaximum; 
        #endregion

        #endregion
    }
}
