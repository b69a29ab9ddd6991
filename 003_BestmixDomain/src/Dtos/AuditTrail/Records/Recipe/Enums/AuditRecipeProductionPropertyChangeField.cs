using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the recipe production properties whose changes the audit trail records, as static
    /// NorrorelEnum members with English default texts and a settable translate token. The
    /// properties are availability, threshold, capacity, rounding factor, scale, dosing order and
    /// bin.
    /// </summary>
    public class AuditRecipeProductionPropertyChangeField : NorrorelEnum, IHasTranslateToken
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

        [DefaultTranslation("Available")]
        public static AuditRecipeProductionPropertyChangeField Available;
        [DefaultTranslation("Threshold")]
        public static AuditRecipeProductionPropertyChangeField Threshold;
        /// <summary>
        /// Capacity is shown as "Max capacity", the same text that the recipe material constraint
        /// set uses.
        /// </summary>
        [DefaultTranslation("Max capacity")]
        public static AuditRecipeProductionPropertyChangeField Capacity;
        [DefaultTranslation("Rounding factor")]
        public static AuditRecipeProductionPropertyChangeField RoundingFactor;
        [DefaultTranslation("Scale")]
        public static AuditRecipeProductionPropertyChangeField Scale;
        [DefaultTranslation("Dosing order")]
        public static AuditRecipeProductionPropertyChangeField DosingOrder;
        [DefaultTranslation("Bin")]
        public static AuditRecipeProductionPropertyChangeField Bin;
        #endregion
    }
}
