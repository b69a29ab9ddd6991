using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the fields that a recipe material constraint change can name, as static NorrorelEnum
    /// members with English default texts and a settable translate token. It holds the six bound
    /// fields of the main material set plus use, threshold, capacity, rounding factor and limit
    /// type.
    /// </summary>
    public class AuditRecipeMaterialConstraintChangeField : NorrorelEnum, IHasTranslateToken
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
        [DefaultTranslation("Minimum")]
        public static AuditRecipeMaterialConstraintChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditRecipeMaterialConstraintChangeField Maximum;
        [DefaultTranslation("Lower limit")]
        public static AuditRecipeMaterialConstraintChangeField LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static AuditRecipeMaterialConstraintChangeField UpperLimit;
        [DefaultTranslation("Root min")]
        public static AuditRecipeMaterialConstraintChangeField RootMinimum;
        [DefaultTranslation("Root max")]
        public static AuditRecipeMaterialConstraintChangeField RootMaximum;
        [DefaultTranslation("Use")]
        public static AuditRecipeMaterialConstraintChangeField Use;
        [DefaultTranslation("Threshold")]
        public static AuditRecipeMaterialConstraintChangeField Threshold;
        /// <summary>
        /// Here the member name and the display text differ: Capacity is shown as "Max capacity".
        /// </summary>
        [DefaultTranslation("Max capacity")]
        public static AuditRecipeMaterialConstraintChangeField Capacity;
        [DefaultTranslation("Rounding factor")]
        public static AuditRecipeMaterialConstraintChangeField RoundingFactor;
        [DefaultTranslation("Limit type")]
        public static AuditRecipeMaterialConstraintChangeField LimitType;

        #endregion
    }
}
